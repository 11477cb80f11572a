/*
 * Reflection-based extension methods that move an object's members, single values and lists
 * through an ISerializeStream as strings, in the direction set by IsSaving. SerializeObject
 * chooses properties, fields or both; each chosen member must carry a SerializeAttribute and is
 * stored under that attribute's Name, or under the member name when Name is empty. ConvertManager
 * turns each value into a string when saving and back into the member's type when loading. An
 * empty converted string is never written, and on load a missing or empty value leaves the member
 * as it was. The List overload wraps its items in a child node, so its Push and Pop calls must
 * stay paired.
 */
using NovelMedicalInterface.Serialize;
using CommonUtil;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Windows;

namespace SerializeBasic
{
    /// <summary>
    /// Turned into BindingFlags by GetBindingFlags, which always adds Instance, so static members
    /// are never serialized.
    /// </summary>
    public enum MemberFlags
    {
        Public = 0,
        NonPublic = 1,
        All = 2,
    }

    public static class SerializeHelper
    {

        /// <summary>
        /// By default only public properties are handled, and fields are skipped unless field is
        /// true, in which case non-public fields are handled. A null stream or null object returns
        /// without doing anything.
        /// </summary>
        public static void SerializeObject(this ISerializeStream serializeStream, object objData, bool property = true,bool field = false,MemberFlags propertyFlags= MemberFlags.Public,MemberFlags fieldFlags= MemberFlags.NonPublic)
        {
            if (serializeStream == null|| objData == null)
            {
                return;
            }

            if(property)
            {
                SerializeProperty(serializeStream, ref objData, propertyFlags);
            }

            if (field)
            {
                SerializeField(serializeStream, ref objData, fieldFlags);
            }
        }

        /// <summary>
        /// Only fields are handled here, public by default. The value is passed by ref, so values
        /// set during loading are copied back into the caller's struct.
        /// </summary>
        public static void SerializeStuct<T>(this ISerializeStream serializeStream, ref T objData, MemberFlags flags = MemberFlags.Public) where T : struct
        {

            SerializeField(serializeStream, ref objData, flags);
        }

        private static BindingFlags GetBindingFlags(MemberFlags flags)
        {
            // Instance is always set. A value outside the three cases leaves Instance alone, with
            // neither Public nor NonPublic, and reflection then finds no members.
            BindingFlags bindflags = BindingFlags.Instance;

            switch (flags)
            {
                case MemberFlags.Public:
                    {
                        bindflags |= BindingFlags.Public;
                    }
                    break;
                case MemberFlags.NonPublic:
                    {
                        bindflags |= BindingFlags.NonPublic;
                    }
                    break;
                case MemberFlags.All:
                    {
                        bindflags |= BindingFlags.Public;
                        bindflags |= BindingFlags.NonPublic;
                    }
                    break;
                default:
                    break;
            }
            return bindflags;
        }

        public static void SerializeProperty<T>(this ISerializeStream serializeStream, ref T objData, MemberFlags flags = MemberFlags.Public)
        {
            BindingFlags bindflags = GetBindingFlags(flags);
            // Members are looked up on the runtime type of objData, not on T, and kept only if at
            // least one SerializeAttribute is present.
            IEnumerable<PropertyInfo> properties = objData.GetType().GetProperties(bindflags).Where(item=> {
                var attributes= item.GetCustomAttributes<SerializeAttribute>();
                return attributes?.Count() > 0;
            });
            // With nothing to serialize this returns before boxing, so objData is not reassigned.
            if (properties ==null||properties?.Count()<1)
            {
                return;
            }

            // Boxed once, so that loaded values set into a value type reach objData.
            object objBox = objData;
            foreach(var item in properties)
            {
                string strTagName = item.Name;
                
                var serAttribute= item.GetCustomAttribute<SerializeAttribute>();
                if(!string.IsNullOrEmpty(serAttribute.Name))
                {
                    strTagName = serAttribute.Name;
                }

                // Write-only properties are skipped when saving because there is nothing to read.
                if (serializeStream.IsSaving())
                {
                    if(!item.CanRead)
                    {
                        continue;
                    }
                    object objValue = item.GetValue(objBox);
                    string strValue = ConvertManager.Convert(objValue);
                    // A null or empty converted value writes no tag at all, so loading it later
                    // leaves the property unchanged.
                    if(!string.IsNullOrEmpty(strValue))
                        serializeStream.Ser(strTagName, ref strValue);

                }
                else
                {
                    // Read-only properties are skipped when loading, so they are still written but
                    // never restored.
                    if(!item.CanWrite)
                    {
                        continue;
                    }
                    string strValue = null;
                    serializeStream.Ser(strTagName, ref strValue);
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        object objValue=ConvertManager.Convert(item.PropertyType, strValue);
                        // A null result from the conversion keeps the property's current value
                        // rather than setting null.
                        if(objValue!=null)
                            item.SetValue(objBox, objValue);
                    }
                }
            }
            // Unboxes the possibly modified copy back into objData. For a reference type this is
            // the same instance.
            objData = (T)objBox;
        }

        /// <summary>
        /// Works like SerializeProperty but on fields. It has no readability or writability check,
        /// so every attributed field is both written and restored.
        /// </summary>
        public static void SerializeField<T>(this ISerializeStream serializeStream, ref T objData, MemberFlags flags = MemberFlags.Public)
        {
            BindingFlags bindflags = GetBindingFlags(flags);
            IEnumerable<FieldInfo> fields = objData.GetType().GetFields(bindflags).Where(item=> {
                var attributes = item.GetCustomAttributes<SerializeAttribute>();
                return attributes?.Count() > 0;
            });
            if (fields == null || fields?.Count() < 1)
            {
                return;
            }

            // Boxed once, so that loaded values set into a value type reach objData.
            object objBox = objData;
            foreach (var item in fields)
            {
                string strTagName = item.Name;

                var serAttribute = item.GetCustomAttribute<SerializeAttribute>();
                if (!string.IsNullOrEmpty(serAttribute.Name))
                {
                    strTagName = serAttribute.Name;
                }

                if (serializeStream.IsSaving())
                {
                    object objValue = item.GetValue(objBox);
                    string strValue = ConvertManager.Convert(objValue);

                    if (!string.IsNullOrEmpty(strValue))
                        serializeStream.Ser(strTagName, ref strValue);
                }
                else
                {
                    string strValue = null;
                    serializeStream.Ser(strTagName, ref strValue);
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        object objValue = ConvertManager.Convert(item.FieldType, strValue);
                        if (objValue != null)
                            item.SetValue(objBox, objValue);
                    }
                }
            }
            objData = (T)objBox;
        }

        /// <summary>
        /// Forwards to Serialize&lt;T&gt;, so Ser and Serialize behave the same on a typed value.
        /// </summary>
        public static void Ser<T>(this ISerializeStream serializeStream, string strTagName, ref T data)
        {
            Serialize(serializeStream, strTagName, ref data);
        }
        /// <summary>
        /// When saving, data is converted to a string before the stream call. When loading,
        /// whatever string the stream returns, possibly null, is passed to
        /// ConvertManager.Convert&lt;T&gt; and the result overwrites data.
        /// </summary>
        public static void Serialize<T>(this ISerializeStream serializeStream, string strTagName, ref T data)
        {
            string strData = null;
            bool bIsSaving = serializeStream.IsSaving();
            if (bIsSaving)
            {
                strData = ConvertManager.Convert(data);
            }

            serializeStream.Ser(strTagName, ref strData);

            if (!bIsSaving)
            {
                data = ConvertManager.Convert<T>(strData);
            }

        }


        public static void Serialize(this ISerializeStream serializeStream, string strTagName, ref object data)
        {
            // The stream is first called with the object itself and then, below, with its string
            // form, both under the same tag.
            serializeStream.Ser(strTagName, ref data);

            string strData = null;
            bool bIsSaving = serializeStream.IsSaving();
            if (bIsSaving)
            {
                strData = ConvertManager.Convert(data);
            }

            serializeStream.Ser(strTagName, ref strData);

            if (!bIsSaving)
            {
                // The target type for loading is the runtime type of data as it stands after the
                // first Ser call, so data must not be null at that point.
                data = ConvertManager.Convert(data.GetType(), strData);
            }

        }


        /// <summary>
        /// Each list item is written under the list's element type name plus its index, for example
        /// "Int320", "Int321". A null list on save writes nothing, not even the wrapper node.
        /// </summary>
        public static void Serialize<T>(this ISerializeStream serializeStream, string strTagName, ref List<T> data)
        {
            if (serializeStream.IsSaving())
            {
                if (data != null)
                {
                    // Push moves the stream into the wrapper node named strTagName; the Pop after
                    // the loop returns to the parent so later calls act on the right level.
                    serializeStream.Push(ref strTagName);

                    for (int index = 0; index < data.Count; index++)
                    {
                        T item = data[index];
                        // For a List<string> the items are named "String0", "String1" and so on;
                        // typeof(T).Name drops any namespace.
                        var strName = typeof(T).Name + index;
                        string strValue = ConvertManager.Convert(item);

                        serializeStream.Ser(strName, ref strValue);
                    }
                    serializeStream.Pop();
                }
            }
            else
            {
                // Loading always replaces data with a new list. The count comes from the number of
                // child nodes, and the names are rebuilt from typeof(T), as on save.
                data = new List<T>();

                serializeStream.Push(ref strTagName);
                // The item count is the stream's size for the pushed node. Each index is read back
                // under the same type-plus-index name used when saving.
                int nSize = serializeStream.GetSize();
                for (int index = 0; index < nSize; index++)
                {
                    var strName = typeof(T).Name + index;
                    string strValue = null;
                    serializeStream.Ser(strName, ref strValue);
                    // A missing item gives a null string, which is still converted and added, so
                    // the list length always equals nSize.
                    T item = ConvertManager.Convert<T>(strValue);
                    
                    data.Add(item);
                }
                serializeStream.Pop();
            }
        }
    }
}
