/*
 * Creates objects whose type is named only at runtime and casts them to T. One overload takes an
 * assembly-qualified name; the other loads an assembly and builds the name from namespace and
 * class name.
 */
using System;
using System.Reflection;

namespace AlroNo
{
    public static class ReflectionHelper
    {
        public static T CreateInstance<T>(string fullName, string assemblyName)
        {
            string name = fullName + "," + assemblyName;
            Type nameType = Type.GetType(name);
            // Passing true allows a non-public parameterless constructor to be used. Failures in
            // this overload are not caught.
            object nameInstance = Activator.CreateInstance(nameType, true);

            return (T)nameInstance;
        }

        public static T CreateInstance<T>(string assemblyName, string nameSpace, string className)
        {
            try
            {
                string fullName = nameSpace + "." + className;

                object nameInstance = Assembly.Load(assemblyName).CreateInstance(fullName);

                return (T)nameInstance;
            }
            catch
            {
                // Load, lookup and cast failures all return default(T) instead of throwing.
                return default(T);
            }
        }
    }
}
