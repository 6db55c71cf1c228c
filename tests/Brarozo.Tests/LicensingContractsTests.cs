/*
 * Checks that a DataContractSerializer given the known types from KnownTypeProvider carries a
 * listed request subtype through a write and a read with its members intact, and throws
 * SerializationException for a Request subtype that is not on the list. RoundTrip serializes
 * through the base Request type, so every subtype it meets must be among the known types.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts;
using QASymphony.Wcf.Contracts.Requests;
using Solrevan.WebServices.Licensing.Contracts.Requests;
using Xunit;

namespace Brarozo.Tests
{
  public class LicensingContractsTests
  {
    [DataContract]
    public class UnlistedRequest : Request { }

    private static Request RoundTrip(Request request, Type[] knownTypes)
    {
      var serializer = new DataContractSerializer(typeof(Request), knownTypes);
      using (var stream = new MemoryStream())
      {
        serializer.WriteObject(stream, request);
        // Rewind before reading; ReadObject starts at the current position, which after writing is
        // the end of the stream.
        stream.Position = 0;
        return (Request)serializer.ReadObject(stream);
      }
    }

    [Fact]
    public void ProcessSerializerCarriesListedRequestAndRefusesUnlisted()
    {
      var knownTypes = KnownTypeProvider.GetKnownTypes(null).ToArray();
      var sent = new ActivateProductRequestV3 { Application = "Brarozo", IsFirstTimeUse = true };

      var back = Assert.IsType<ActivateProductRequestV3>(RoundTrip(sent, knownTypes));
      Assert.Equal("Brarozo", back.Application);
      Assert.True(back.IsFirstTimeUse);

      Assert.Throws<SerializationException>(() => RoundTrip(new UnlistedRequest(), knownTypes));
    }
  }
}
