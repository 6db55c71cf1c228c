/*
 * Checks that ToXml followed by ToObject, and Clone, both keep a data contract's members, that
 * Clone returns a separate instance, and that TryToObject returns false for XML whose root and
 * namespace are another type's.
 */
using System.Runtime.Serialization;
using solreVan.Core.Utilities;
using Xunit;

namespace Brarozo.Tests
{
  public class CoreMappingTests
  {
    [DataContract]
    public class Sample
    {
      [DataMember] public string Name { get; set; }
      [DataMember] public int Count { get; set; }
    }

    [Fact]
    public void XmlAndCloneRoundTripAndBadXmlIsRefused()
    {
      var sample = new Sample { Name = "a", Count = 3 };

      var back = sample.ToXml().ToObject<Sample>();
      var clone = (Sample)sample.Clone();

      Assert.Equal(("a", 3), (back.Name, back.Count));
      Assert.Equal(("a", 3), (clone.Name, clone.Count));
      Assert.NotSame(sample, clone);
      Assert.False("<Other xmlns=\"x\"/>".TryToObject(out Sample _));
    }
  }
}
