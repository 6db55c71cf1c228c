/*
 * Attribute that takes one string argument and discards it.
 */
using System;

namespace solreVan.Publishing.Tfs
{
    public class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(String str)
        {

        }
    }
}
