using System;
using System.IO;

namespace solreVan.Core
{
  /// <summary>
  /// Folders of the running program. The name clashes with System.AppContext, so callers that
  /// import System name it as solreVan.Core.AppContext.
  /// </summary>
  public static class AppContext
  {
    public static string AppFolder
    {
      get { return AppDomain.CurrentDomain.BaseDirectory; }
    }

    public static string TempFolder
    {
      get { return Path.Combine(Path.GetTempPath(), "solreVan"); }
    }

    /// <summary>
    /// The build copies every publisher plug-in here.
    /// </summary>
    public static string PublisherPluginsFolder
    {
      get { return Path.Combine(AppFolder, "plugins", "Publishers"); }
    }
  }
}
