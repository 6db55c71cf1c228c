// Stand-in for Caliburn v1 (Caliburn.Core.Logging): the framework's own log, written to log4net.
using log4net;

namespace Caliburn.Core.Logging
{
    public static class Log
    {
        public static readonly ILog Framework = LogManager.GetLogger("Caliburn");
    }
}
