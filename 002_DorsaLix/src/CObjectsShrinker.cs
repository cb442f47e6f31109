/*
 * Trims objects in place by resetting every property that is not on a keep-list to its type's
 * default. It follows dotted names into nested objects and applies the same list to each element
 * of an object array. Any exception is logged through DaldaTor.CLogger.Error and swallowed, so a
 * failure can leave the object partly cleared.
 */
using System;
using System.Linq;
using System.Reflection;

namespace DorsaLix
{
    /// <summary>
    /// Clears in place every settable property not named, matching names case-insensitively. A dotted name
    /// keeps the parent and recurses: ["Token", "AdminUser.Username"] on a CAdminSession keeps
    /// Token and AdminUser, and clears everything in AdminUser except Username.
    /// </summary>
    public class CObjectsShrinker
    {
        /// <summary>
        /// A null object, or a null or empty name list, returns at once, and this is what ends
        /// recursion. A kept property named without a dot, such as "AdminUser", recurses with no
        /// sub-names and is left whole.
        /// </summary>
        public static void KeepProperties(ref object data, string[] propertiesNames)
        {
            try
            {
                if (data == null || propertiesNames == null || propertiesNames.Length == 0)
                    return;
                // First change to lower
                propertiesNames = propertiesNames.Select(p => p.ToLower()).ToArray();

                Type type = data.GetType();
                if (type.IsArray)
                {
                    // Each element is shrunk with the same names. Elements are changed in place,
                    // so nothing is written back into the array.
                    for (int i = 0; i < (data as object[]).Length; i++)
                    {
                        object optData = (data as object[])[i];
                        CObjectsShrinker.KeepProperties(ref optData, propertiesNames);
                    }
                }
                else if (type.IsClass)
                {
                    PropertyInfo[] properties = type.GetProperties();
                    foreach (PropertyInfo property in properties)
                    {
                        string propertyName = property.Name.ToLower();
                        // A property survives when it is named exactly or is the prefix of a
                        // dotted name; "adminuser.username" keeps adminuser because it starts with
                        // "adminuser.".
                        if (!propertiesNames.Any(p => p == propertyName || p.StartsWith(propertyName + ".")))
                        {
                            // Read-only properties and indexers are skipped and keep their values.
                            if (property.CanWrite && property.GetIndexParameters().Length == 0)
                                property.SetValue(data, CObjectsShrinker.getDefault(property.PropertyType), null);
                        }
                        // Check if Property is Array or a Class => SubProperties
                        else if (property.PropertyType.IsArray || property.PropertyType.IsClass)
                        {
                            object optData = property.GetValue(data, null);
                            // Removes the parent prefix, so "adminuser.username" becomes
                            // "username" for the nested call.
                            string[] propertySubNames = propertiesNames.Where(p => p.StartsWith(propertyName + ".")).Select(p => p.Remove(0, propertyName.Length + 1)).ToArray();
                            CObjectsShrinker.KeepProperties(ref optData, propertySubNames);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DaldaTor.CLogger.Error(ex);
            }
        }

        private static object getDefault(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }
    }
}
