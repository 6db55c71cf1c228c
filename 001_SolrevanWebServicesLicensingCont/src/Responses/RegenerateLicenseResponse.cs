/*
 * Adds nothing to GenerateLicenseResponse; only its contract name differs on the wire.
 */
using System.Runtime.Serialization;

namespace Solrevan.WebServices.Licensing.Contracts.Responses
{
    [DataContract]
    public class RegenerateLicenseResponse : GenerateLicenseResponse
    {
    }
}
