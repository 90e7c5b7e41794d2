/*
 * Supplies a GetTypeInfo extension that returns the given Type unchanged.
 */
using System;

namespace GrapeCity.Enterprise.Data.DataEngine.Extensions
{
    static class TypeExtensions
    {
        public static Type GetTypeInfo(this Type type)
        {
            return type;
        }
    }
}
