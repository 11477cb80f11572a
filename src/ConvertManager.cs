using System;
using System.ComponentModel;

namespace CommonUtil
{
    /// <summary>
    /// Converts values to and from their text in invariant culture, through the type's
    /// TypeDescriptor converter.
    /// </summary>
    public static class ConvertManager
    {
        /// <summary>
        /// The value's text, or null for a null value.
        /// </summary>
        public static string Convert(object value)
        {
            if (value == null)
                return null;
            return TypeDescriptor.GetConverter(value).ConvertToInvariantString(value);
        }

        /// <summary>
        /// The value of type that strValue stands for, or null where strValue is null or does not
        /// convert.
        /// </summary>
        public static object Convert(Type type, string strValue)
        {
            if (strValue == null)
                return null;
            try
            {
                return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(strValue);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// As Convert(Type, string), with default(T) in place of null.
        /// </summary>
        public static T Convert<T>(string strValue)
        {
            object objValue = Convert(typeof(T), strValue);
            return (objValue == null) ? default(T) : (T)objValue;
        }
    }
}
