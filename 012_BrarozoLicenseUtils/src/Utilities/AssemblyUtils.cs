using System;
using System.Reflection;

namespace Brarozo.LicenseUtils.Utilities
{
    public static class AssemblyUtils
    {
        public static string CompanyName
        {
            get { return _companyName.Value; }
        }
        private static readonly Lazy<string> _companyName = new Lazy<string>(() => Get<AssemblyCompanyAttribute>().Company);
        

        public static string CopyrightHolder
        {
            get { return _copyrightHolder.Value; }
        }
        private static readonly Lazy<string> _copyrightHolder = new Lazy<string>(() => Get<AssemblyCopyrightAttribute>().Copyright);

        public static string Description
        {
            get { return _description.Value; }
        }
        private static readonly Lazy<string> _description = new Lazy<string>(() => Get<AssemblyDescriptionAttribute>().Description);

        public static string ProductName
        {
            get { return _productName.Value; }
        }
        private static readonly Lazy<string> _productName = new Lazy<string>(() => Get<AssemblyProductAttribute>().Product);

        public static Version Version
        {
            get { return _version.Value; }
        }
        private static readonly Lazy<Version> _version = 
            new Lazy<Version>(() => Assembly.GetExecutingAssembly().GetName().Version);

        /// <summary>
        /// Returns the first matching attribute, or null when there is none. The Lazy lambdas above
        /// read a property from the result directly, so each of these attributes must be declared
        /// on the entry assembly.
        /// </summary>
        private static T Get<T>() where T: class
        {
            var attrs = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(T), false);
            if (attrs.Length > 0)
            {
                return (T)attrs[0];
            }
            return null;
        }
    }
}
