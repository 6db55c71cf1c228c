using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QASymphony.Wcf.Contracts.Responses
{
  /// <summary>
  /// Base of every answer from ILicensingService.Process; Exception is set when the service failed.
  /// </summary>
  [DataContract]
  [KnownType("GetKnownTypes")]
  public class Response
  {
    [DataMember]
    public ExceptionDetail Exception { get; set; }

    private static IEnumerable<Type> GetKnownTypes()
    {
      return KnownTypeProvider.GetKnownTypes(null);
    }
  }

  [DataContract]
  public class ExceptionDetail
  {
    [DataMember]
    public string Message { get; set; }

    [DataMember]
    public string Type { get; set; }
  }
}
