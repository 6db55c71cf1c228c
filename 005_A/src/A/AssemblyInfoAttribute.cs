/*
 * Declares an attribute whose constructor accepts a string but stores nothing.
 */
namespace A
{
    using System;

    public class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
