using System.Diagnostics;

namespace solreVan.Core.Win32
{
  public static class ProcessRunner
  {
    /// <summary>
    /// Starts a program and returns its exit code, or 0 when not waiting for it.
    /// </summary>
    public static int Run(string fileName, string arguments, bool waitForExit, bool hideWindow)
    {
      var startInfo = new ProcessStartInfo(fileName, arguments)
      {
        UseShellExecute = false,
        CreateNoWindow = hideWindow,
        WindowStyle = hideWindow ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal
      };
      using (var process = Process.Start(startInfo))
      {
        if (!waitForExit)
          return 0;
        process.WaitForExit();
        return process.ExitCode;
      }
    }
  }
}
