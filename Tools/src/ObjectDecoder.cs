/*
 * Turns any object into text for logs. Null becomes "Null", and values with their own ToString
 * print as is. Sequences are rendered item by item, and other objects list each public property as
 * {Name : value}. Any exception during rendering falls back to the object's plain ToString.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;
using Interfaces.Utils;

namespace Tools
{
    public class ObjectDecoder : IObjectDecoder
    {
        public string DecodeObjData(object obj)
        {
            if (obj == null)
            {
                return "Null";
            }

            try
            {
                // This check runs before the IEnumerable branch, so a string prints whole rather
                // than character by character.
                if (IsPrimitiveType(obj))
                {
                    return obj.ToString();
                }

                var objData = new StringBuilder();

                if (obj is IEnumerable enumerable)
                {
                    // Each item's text is followed by a space. A null item throws inside
                    // GetObjectPropertiesAndValues, which sends the whole call to the catch.
                    foreach (var o in enumerable)
                    {
                        objData.Append(GetObjectPropertiesAndValues(o) + " ");
                    }
                }
                else
                {
                    objData.Append(GetObjectPropertiesAndValues(obj));
                }
                return objData.ToString();
            }
            catch (Exception)
            {
                return obj.ToString();
            }
        }

        private bool IsPrimitiveType(object obj)
        {
            // An object counts as primitive when its ToString differs from its type name, meaning
            // ToString is overridden. For example, 5 prints "5" rather than "System.Int32".
            return obj.GetType().ToString() != obj.ToString();
        }

        private string GetObjectPropertiesAndValues(object obj)
        {
            if (IsPrimitiveType(obj))
            {
                return obj.ToString();
            }

            var objData = new StringBuilder();
            PropertyInfo[] properties = obj.GetType().GetProperties();
            if (properties == null || properties.Length == 0)
            {
                objData.Append(obj.ToString());
                return objData.ToString();
            }

            foreach (var p in properties)
            {
                // An indexer has no single value to read, and a null value prints as "Null".
                if (p.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                objData.Append("{" + p.Name + " : " + (p.GetValue(obj)?.ToString() ?? "Null") + "} ");
            }
            return objData.ToString();
        }
    }
}
