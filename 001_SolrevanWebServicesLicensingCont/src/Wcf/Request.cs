using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QASymphony.Wcf.Contracts.Requests
{
  /// <summary>
  /// Base of every message sent through ILicensingService.Process.
  /// </summary>
  [DataContract]
  [KnownType("GetKnownTypes")]
  public class Request
  {
    [DataMember]
    public string Application { get; set; }

    private static IEnumerable<Type> GetKnownTypes()
    {
      return KnownTypeProvider.GetKnownTypes(null);
    }
  }
}
