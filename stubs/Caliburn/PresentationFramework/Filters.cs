// Stand-in for Caliburn v1 (Caliburn.PresentationFramework.Filters): action filters.
using System;

namespace Caliburn.PresentationFramework.Filters
{
    /// <summary>An exception from an action (or its coroutine) goes to the named method of the model.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class RescueAttribute : Attribute
    {
        public RescueAttribute(string methodName)
        {
            MethodName = methodName;
        }

        public string MethodName { get; private set; }
    }

    /// <summary>The action's CanX guard is checked again on every property change of the model.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AutoCheckAvailabilityAttribute : Attribute
    {
    }
}
