// Part of the stand-in for the maker's library Belrezo.Common (not served by any registry): reads
// typed values from the SQLite rows the client hands to the DataRow constructors.
using System;
using System.Data;

namespace Belrezo.Common.Objects
{
    /// <summary>
    /// Tolerant column access: a column that is absent from the row, or holds DBNull, yields the
    /// fallback. SQLite gives integers back as any integral type, booleans as integers and GUIDs
    /// as Guid, 16 bytes or text, so values are converted rather than cast.
    /// </summary>
    internal static class RowReader
    {
        public static bool Has(DataRow row, string column)
        {
            return row != null
                && row.Table != null
                && row.Table.Columns.Contains(column)
                && row[column] != null
                && row[column] != DBNull.Value;
        }

        public static string GetString(DataRow row, string column, string fallback = null)
        {
            return Has(row, column) ? Convert.ToString(row[column]) : fallback;
        }

        public static ulong GetULong(DataRow row, string column)
        {
            return Has(row, column) ? Convert.ToUInt64(row[column]) : 0UL;
        }

        public static uint GetUInt(DataRow row, string column)
        {
            return Has(row, column) ? Convert.ToUInt32(row[column]) : 0U;
        }

        public static uint? GetNullableUInt(DataRow row, string column)
        {
            return Has(row, column) ? Convert.ToUInt32(row[column]) : (uint?)null;
        }

        public static int GetInt(DataRow row, string column)
        {
            return Has(row, column) ? Convert.ToInt32(row[column]) : 0;
        }

        public static double GetDouble(DataRow row, string column)
        {
            return Has(row, column) ? Convert.ToDouble(row[column]) : 0.0;
        }

        public static bool GetBool(DataRow row, string column)
        {
            if (!Has(row, column))
            {
                return false;
            }

            object value = row[column];
            if (value is bool)
            {
                return (bool)value;
            }

            string text = value as string;
            if (text != null)
            {
                bool parsed;
                if (bool.TryParse(text, out parsed))
                {
                    return parsed;
                }
            }

            return Convert.ToInt64(value) != 0;
        }

        public static DateTime GetDateTime(DataRow row, string column)
        {
            DateTime? value = GetNullableDateTime(row, column);
            return value.HasValue ? value.Value : DateTime.MinValue;
        }

        public static DateTime? GetNullableDateTime(DataRow row, string column)
        {
            if (!Has(row, column))
            {
                return null;
            }

            object value = row[column];
            if (value is DateTime)
            {
                return (DateTime)value;
            }

            DateTime parsed;
            if (DateTime.TryParse(Convert.ToString(value), out parsed))
            {
                return parsed;
            }

            return null;
        }

        public static Guid? GetNullableGuid(DataRow row, string column)
        {
            if (!Has(row, column))
            {
                return null;
            }

            object value = row[column];
            if (value is Guid)
            {
                return (Guid)value;
            }

            byte[] bytes = value as byte[];
            if (bytes != null)
            {
                return bytes.Length == 16 ? new Guid(bytes) : (Guid?)null;
            }

            Guid parsed;
            if (Guid.TryParse(Convert.ToString(value), out parsed))
            {
                return parsed;
            }

            return null;
        }

        public static Guid GetGuid(DataRow row, string column)
        {
            Guid? value = GetNullableGuid(row, column);
            return value.HasValue ? value.Value : Guid.Empty;
        }

        public static byte[] GetBytes(DataRow row, string column)
        {
            return Has(row, column) ? row[column] as byte[] : null;
        }
    }
}
