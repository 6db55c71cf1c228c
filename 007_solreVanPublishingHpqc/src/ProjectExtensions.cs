/*
 * Adds a project lookup that returns the first defect field whose name, compared case-sensitively,
 * and type both match. It returns null when nothing matches or when the project has no field list.
 */
using System;
using System.Linq;
using solreVan.Publishing.Hpqc.Models;

namespace solreVan.Publishing.Hpqc
{
    internal static class ProjectExtensions
    {
        public static solreVan.Publishing.Hpqc.Models.Field GetFieldBy(this Project project, string name, FieldType type)
        {
            if (project.DefectFields == null)
                return null;
            return (from f in project.DefectFields
                    where f.Name == name && f.Type == type
                    select f).FirstOrDefault();
        }
    }
}
