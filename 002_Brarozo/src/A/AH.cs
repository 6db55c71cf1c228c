namespace A
{
    using System;

    /// <summary>
    /// Says which properties of a class the change tracking (ChangeTrackingService) watches: with
    /// RequireExplicitMarking only those marked ControlledProperty (LF), and with
    /// IncludeBaseProperties also those its base classes declare.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    internal class AH : Attribute
    {
        public bool RequireExplicitMarking { get; set; }

        public bool IncludeBaseProperties { get; set; }
    }
}
