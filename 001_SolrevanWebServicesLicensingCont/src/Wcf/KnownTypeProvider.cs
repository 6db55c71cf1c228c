/*
 * Gathers once, from this assembly, every concrete subtype of Request or Response, and returns
 * that same array from GetKnownTypes whatever attribute provider is passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QASymphony.Wcf.Contracts.Requests;
using QASymphony.Wcf.Contracts.Responses;

namespace QASymphony.Wcf.Contracts
{
  /// <summary>
  /// Lists every request and response message of this assembly for ILicensingService.Process.
  /// </summary>
  public static class KnownTypeProvider
  {
    /// <summary>
    /// Built by the static initializer, so a new message class added to this assembly is picked up
    /// with no list to edit; Request and Response themselves are excluded even if they were made
    /// concrete.
    /// </summary>
    private static readonly Type[] KnownTypes = typeof(KnownTypeProvider).Assembly.GetTypes()
      .Where(t => !t.IsAbstract && (typeof(Request).IsAssignableFrom(t) || typeof(Response).IsAssignableFrom(t)))
      .Where(t => t != typeof(Request) && t != typeof(Response))
      .ToArray();

    public static IEnumerable<Type> GetKnownTypes(ICustomAttributeProvider provider)
    {
      return KnownTypes;
    }
  }
}
