// Stand-in for Caliburn v1 (Caliburn.Core.Invocation): invoking a model's action, running the
// coroutine it returns and sending failures to its [Rescue] method.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Caliburn.Core.Logging;
using Caliburn.PresentationFramework.Filters;
using Caliburn.PresentationFramework.RoutedMessaging;

namespace Caliburn.Core.Invocation
{
    public static class ActionInvoker
    {
        public static void Invoke(object target, MethodInfo method, object source)
        {
            object returned;
            try
            {
                returned = method.Invoke(target, null);
            }
            catch (TargetInvocationException ex)
            {
                if (!Rescue(target, method, ex.InnerException)) ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                return;
            }

            var result = returned as IResult;
            var results = returned as IEnumerable<IResult>;
            if (results != null) result = new SequentialResult(results);
            if (result == null) return;
            result.Completed += (s, e) =>
            {
                if (e.Error != null && !Rescue(target, method, e.Error))
                    Log.Framework.Error("Unhandled error in " + method.Name, e.Error);
            };
            result.Execute(new ResultExecutionContext(target, method, source));
        }

        /// <summary>Calls the method named by [Rescue] on the action or its class; false when there is none.</summary>
        public static bool Rescue(object target, MethodInfo method, Exception error)
        {
            var rescue = method.GetCustomAttributes(typeof(RescueAttribute), true)
                .Concat(target.GetType().GetCustomAttributes(typeof(RescueAttribute), true))
                .Cast<RescueAttribute>().FirstOrDefault();
            if (rescue == null) return false;
            var handler = target.GetType().GetMethod(rescue.MethodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            handler.Invoke(target, handler.GetParameters().Length == 0 ? null : new object[] { error });
            return true;
        }
    }
}
