/*
 * Adds an extension method that reports whether a value of type other can be assigned to type
 * self, using TypeInfo.
 */
using System;
using System.Reflection;

namespace GeoJSON.Net.Converters
{
    public static class TypeExtensions
    {
        public static bool IsAssignableFromType(this Type self, Type other)
        {
            return self.GetTypeInfo().IsAssignableFrom(other.GetTypeInfo());
        }
    }
}
