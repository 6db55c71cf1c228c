using System;

namespace A {
    /// <summary>
    /// Marks an annotation view model whose state is saved with the document.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal class PersistentAttribute : Attribute {
    }

    /// <summary>
    /// Marks a property (public or private) of a persistent view model that is saved with it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal class PersistentPropertyAttribute : Attribute {
    }
}
