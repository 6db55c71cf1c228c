/*
 * Global slots for the license validator and update agent, filled by ShellApplication at startup.
 */
using A;
using Brarozo.Shell.Services.Licensing;

namespace Brarozo.Shell.App
{
    internal static partial class Global
    {
        public static LicenseValidator LicensingAgent { get; set; }

        public static UpdateAgent UpdateAgent { get; set; }
    }
}
