namespace A
{
    using System;

    /// <summary>
    /// Says which properties of a class the change tracking (ChangeTrackingService) watches: with
    /// RequireExplicitMarking only those marked ControlledProperty (ControlledPropertyAttribute), and with
    /// IncludeBaseProperties also those its base classes declare.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    internal class ChangeTrackingAttribute : Attribute
    {
        public bool RequireExplicitMarking { get; set; }

        public bool IncludeBaseProperties { get; set; }
    }
}
