/*
 * Allowed only on properties, once each and not inherited, carrying just an IsExcluded flag
 * defaulting to false.
 */
namespace A
{
    using System;

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    internal class ControlledPropertyAttribute : Attribute
    {
        public ControlledPropertyAttribute()
        {
        }

        public bool IsExcluded { get; set; }
    }
}
