// Stand-in for the Rhino.Licensing library: reads a licence XML file, checks its XML signature
// against the RSA public key XML and its expiry date, and exposes the licence's values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Rhino.Licensing
{
    public enum LicenseType
    {
        Trial,
        Subscription
    }

    public class LicenseNotFoundException : Exception
    {
        public LicenseNotFoundException(string message) : base(message) { }
    }

    public class LicenseExpiredException : Exception
    {
        public LicenseExpiredException(string message) : base(message) { }
    }

    /// <summary>
    /// A licence is &lt;license id=".." expiration=".." type=".." [other attributes]&gt; with an
    /// enveloped XML signature over the whole document. The other attributes become LicenseAttributes.
    /// </summary>
    public class LicenseValidator
    {
        private readonly string publicKey;
        private readonly string licensePath;

        public LicenseValidator(string publicKey, string licensePath)
        {
            this.publicKey = publicKey;
            this.licensePath = licensePath;
            LicenseAttributes = new Dictionary<string, string>();
        }

        public IDictionary<string, string> LicenseAttributes { get; private set; }
        public LicenseType LicenseType { get; private set; }
        public DateTime ExpirationDate { get; private set; }

        public void AssertValidLicense()
        {
            LicenseAttributes.Clear();
            if (!File.Exists(licensePath) || !TryLoadingLicenseValuesFromValidatedXml(File.ReadAllText(licensePath)))
                throw new LicenseNotFoundException("Could not find a valid license at " + licensePath);
            if (DateTime.UtcNow > ExpirationDate)
                throw new LicenseExpiredException("Expiration Date : " + ExpirationDate);
        }

        private bool TryLoadingLicenseValuesFromValidatedXml(string xml)
        {
            try
            {
                var doc = new XmlDocument { PreserveWhitespace = true };
                doc.LoadXml(xml);
                var signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                if (signatures.Count != 1)
                    return false;
                var signedXml = new SignedXml(doc);
                signedXml.LoadXml((XmlElement)signatures[0]);
                // Only a signature over the whole document (reference "") vouches for the licence values.
                if (signedXml.SignedInfo.References.Count != 1 || ((Reference)signedXml.SignedInfo.References[0]).Uri != "")
                    return false;
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(publicKey);
                    if (!signedXml.CheckSignature(rsa))
                        return false;
                }
                var license = doc.DocumentElement;
                if (license.Name != "license")
                    return false;
                ExpirationDate = XmlConvert.ToDateTime(license.GetAttribute("expiration"), XmlDateTimeSerializationMode.Utc);
                LicenseType = (LicenseType)Enum.Parse(typeof(LicenseType), license.GetAttribute("type"));
                foreach (XmlAttribute attribute in license.Attributes)
                {
                    if (attribute.Name != "id" && attribute.Name != "expiration" && attribute.Name != "type")
                        LicenseAttributes[attribute.Name] = attribute.Value;
                }
                return true;
            }
            catch (Exception)
            {
                // A file that isn't a well-formed, signed licence is treated as no licence.
                return false;
            }
        }
    }
}
