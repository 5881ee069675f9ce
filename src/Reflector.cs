/*
 * Extension helpers that read members of any object by reflection. GetFieldValue looks up one
 * instance field, public or not, by its exact, case-sensitive name and returns its value.
 * ToDynamic copies every property and public field of an object into an ExpandoObject.
 */
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Reflection;

namespace gates.src
{
    public static class Reflector
    {
        public static object GetFieldValue(this object obj, string fieldName)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            

            // Private fields declared in base classes are not part of this list. Such a name
            // returns null, just like an unknown name or a field that holds null.
            FieldInfo[] fields = obj.GetType()
                .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < fields.Length; i++)
            {
                if (fields[i].Name.Equals(fieldName))
                {
                    return fields[i].GetValue(obj);
                }
            }

            return null;
        }


        public static ExpandoObject ToDynamic(this object value)
        {
            // The value must not be null, because its runtime type is read directly.
            System.Collections.Generic.IDictionary<string, object> expando = new ExpandoObject();

            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(value.GetType()))
            {
                expando.Add(property.Name, property.GetValue(value));
            }

            // Only public fields are copied here, including public instance and static fields.
            FieldInfo[] fields = value.GetType().GetFields();
            foreach (FieldInfo field in fields)
            {
                expando.Add(field.Name, field.GetValue(value));
            }

            return expando as ExpandoObject;
        }
    }
}
