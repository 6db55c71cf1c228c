using System;
using System.Reflection;

namespace solreVan.Core.Utilities
{
  public static class AssemblyUtils
  {
    private static readonly Lazy<string> _companyName =
      new Lazy<string>(() => Get<AssemblyCompanyAttribute>().Company);

    private static readonly Lazy<string> _copyrightHolder =
      new Lazy<string>(() => Get<AssemblyCopyrightAttribute>().Copyright);

    private static readonly Lazy<string> _description =
      new Lazy<string>(() => Get<AssemblyDescriptionAttribute>().Description);

    private static readonly Lazy<string> _productName =
      new Lazy<string>(() => Get<AssemblyProductAttribute>().Product);

    /// <summary>
    /// Version is read from the entry assembly's name rather than from an attribute.
    /// </summary>
    private static readonly Lazy<Version> _version =
      new Lazy<Version>(() => Assembly.GetEntryAssembly().GetName().Version);

    public static string CompanyName { get { return _companyName.Value; } }
    public static string CopyrightHolder { get { return _copyrightHolder.Value; } }
    public static string Description { get { return _description.Value; } }
    public static string ProductName { get { return _productName.Value; } }
    public static Version Version { get { return _version.Value; } }

    /// <summary>
    /// Looks up attributes declared directly on the entry assembly (inherit is false) and returns
    /// the first match, or null when none is declared.
    /// </summary>
    private static T Get<T>() where T : class
    {
      var attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(T), false);
      if (attributes.Length > 0)
        return (T)attributes[0];
      else return null;
    }
  }
}
