// Stand-in for the extension-method class of Belrezo.Util.Extensions (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Belrezo.Util.Extensions
{
    public static class SerializationExtensions
    {
        /// <summary>
        /// Serializes the object with XmlSerializer to an XML string.
        /// </summary>
        public static string XMLSerialize(this object obj)
        {
            if (obj == null)
            {
                return null;
            }
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                serializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Reads XML written by <see cref="XMLSerialize"/> back into an object of the given type.
        /// Returns null when the text is empty or does not deserialize.
        /// </summary>
        public static object XMLDeserialize(this string xml, Type type)
        {
            if (string.IsNullOrEmpty(xml) || type == null)
            {
                return null;
            }
            try
            {
                XmlSerializer serializer = new XmlSerializer(type);
                using (StringReader reader = new StringReader(xml))
                {
                    return serializer.Deserialize(reader);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Turns the user's wildcards into SQL LIKE ones: * becomes % and ? becomes _.
        /// </summary>
        public static string FixSqlWildCards(this string s)
        {
            if (s == null)
            {
                return null;
            }
            return s.Replace('*', '%').Replace('?', '_');
        }

        /// <summary>
        /// Joins the items with the separator.
        /// </summary>
        public static string ToStringList<T>(this IEnumerable<T> list, string separator)
        {
            return ToStringList(list, separator, null);
        }

        /// <summary>
        /// Joins the items with the separator, first converting each one to
        /// <paramref name="convertTo"/> (an enum converted to an integer type gives its number).
        /// </summary>
        public static string ToStringList<T>(this IEnumerable<T> list, string separator, Type convertTo)
        {
            if (list == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (T item in list)
            {
                if (!first)
                {
                    sb.Append(separator);
                }
                first = false;

                object value = item;
                if (convertTo != null && value != null)
                {
                    value = Convert.ChangeType(value, convertTo, CultureInfo.InvariantCulture);
                }
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }
    }
}
