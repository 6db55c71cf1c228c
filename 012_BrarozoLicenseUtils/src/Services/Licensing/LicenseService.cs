/*
 * Validates a license file against a public key embedded in the assembly and writes its email,
 * activation code and computer ID as three labelled lines into a text file, returning that file's
 * path. GenerateLicenseInfoFile runs the whole sequence; GetPublicKey only supplies the key text
 * to the Rhino.Licensing validator.
 */
namespace Brarozo.LicenseUtils.Services.Licensing
{
    using System;
    using System.IO;
    using System.Reflection;
    using Rhino.Licensing;
    using Brarozo.LicenseUtils.Utilities;

    /// <summary>
    /// The service that is used to work with license.
    /// </summary>
    internal class LicenseService
    {
        /// <summary>
        /// Generates the license info file.
        /// </summary>
        /// <param name="licenseFilePath">The license file path.</param>
        /// <param name="licenseInfoFilePath">The path of the license info file to write, or null to use the temporary folder.</param>
        /// <returns>The location of the license info file.</returns>
        /// <exception cref="System.Exception">
        /// If the license file cannot be found.
        /// </exception>
        public string GenerateLicenseInfoFile(string licenseFilePath, string licenseInfoFilePath = null)
        {
            // A missing license file fails early with a plain Exception, before the key is loaded
            // or any folder is created.
            if (!File.Exists(licenseFilePath))
                throw new Exception("Cannot find license information of solreVan.");

            string publicKey = this.GetPublicKey();

            var validator = new LicenseValidator(publicKey, licenseFilePath);
            try
            {
                validator.AssertValidLicense();
            }
            catch (LicenseNotFoundException ex)
            {
                // Only this exception type is rewrapped as a corrupted file; any other exception
                // from validation propagates unchanged.
                throw new ApplicationException("License file was corrupted.", ex);
            }

            // A missing attribute becomes an empty string, so its line is still written with
            // nothing after the label.
            string email = validator.LicenseAttributes.ContainsKey("Email")
                       ? validator.LicenseAttributes["Email"]
                       : string.Empty;

            string activationCode = validator.LicenseAttributes.ContainsKey("ActivationCode")
                                        ? validator.LicenseAttributes["ActivationCode"]
                                        : string.Empty;

            string computerID = validator.LicenseAttributes.ContainsKey("ComputerID")
                                        ? validator.LicenseAttributes["ComputerID"]
                                        : string.Empty;

            // Runs even when an explicit output path is given, so the temp folder is ensured in
            // every call that gets this far.
            if (!Directory.Exists(AppUtils.TempFolder))
            {
                Directory.CreateDirectory(AppUtils.TempFolder);
            }

            // A null path selects request.txt in the temp folder; FileMode.Create overwrites an
            // existing file of that name.
            string requestFile = licenseInfoFilePath ?? Path.Combine(AppUtils.TempFolder, "request.txt");
            using (var fs = new FileStream(requestFile, FileMode.Create, FileAccess.Write))
            {
                using (var writer = new StreamWriter(fs))
                {
                    writer.WriteLine("Email: {0}", email);
                    writer.WriteLine("Activation code: {0}", activationCode);
                    writer.WriteLine("Computer ID: {0}", computerID);

                    writer.Close();
                }
            }

            return requestFile;
        }

        private string GetPublicKey()
        {
            // If the resource name does not match, the stream is null and the StreamReader
            // constructor throws ArgumentNullException.
            Stream stream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("Brarozo.LicenseUtils.Services.Licensing.publicKey.xml");
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
