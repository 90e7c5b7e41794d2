/*
 * Adds a GetTypeInfo extension on Type that returns its argument unchanged.
 */
using System;

namespace GrapeCity.Enterprise.Data.VisualBasicReplacement
{
    internal static class TypeExtensions
    {
        public static Type GetTypeInfo(this Type type)
        {
            return type;
        }
    }
}
