/*
 * Declares a marker attribute that carries no data and is applicable only to classes.
 */
using System;

namespace RalriNia.Model.Annotation
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CleanerAttribute : Attribute
    {
        public CleanerAttribute() { }
    }
}
