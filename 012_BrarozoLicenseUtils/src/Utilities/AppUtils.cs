using System;
using System.IO;
using solreVan.Core.Utilities;

namespace Brarozo.LicenseUtils.Utilities
{
    public static class AppUtils
    {
        public const string LicenseFileInfo = "solreVan License|*.lic";
        /// <summary>
        /// Both folder levels come from the entry assembly's attributes. For example, product "X"
        /// gives X.log and X.lic under LocalApplicationData\company\X.
        /// </summary>
        public static readonly string AppFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
            AssemblyUtils.CompanyName, AssemblyUtils.ProductName);      
        public static readonly string LogFilePath = Path.Combine(AppFolder, AssemblyUtils.ProductName + ".log");
        public static readonly string LicenseFilePath = Path.Combine(AppFolder, AssemblyUtils.ProductName + ".lic");
        /// <summary>
        /// Values are computed once, on first use of this class.
        /// </summary>
        public static readonly string TempFolder = Path.Combine(AppFolder, "Temp");

        // The explicit static constructor keeps that first use the moment the values are computed
        // (without it a runtime may compute them as soon as a method naming them is compiled).
        static AppUtils() { }
    }
}
