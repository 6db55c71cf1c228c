// Stand-in for Caliburn v1 (Caliburn.PresentationFramework.Invocation): running work on the UI
// thread or in the background.
using System;
using System.Threading;

namespace Caliburn.PresentationFramework.Invocation
{
    public static class Execute
    {
        /// <summary>The UI thread's context, taken when the framework starts and when it binds a view.</summary>
        internal static SynchronizationContext UIContext;

        internal static void CaptureUIContext()
        {
            if (SynchronizationContext.Current != null) UIContext = SynchronizationContext.Current;
        }

        public static void OnBackgroundThread(Action action)
        {
            ThreadPool.QueueUserWorkItem(state => action());
        }

        public static void OnUIThread(Action action)
        {
            var context = UIContext;
            if (context == null || context == SynchronizationContext.Current) action();
            else context.Send(state => action(), null);
        }

        public static void OnUIThreadAsync(Action action)
        {
            var context = UIContext;
            if (context == null) action();
            else context.Post(state => action(), null);
        }
    }
}
