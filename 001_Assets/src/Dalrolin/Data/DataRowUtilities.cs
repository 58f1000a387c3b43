namespace Dalrolin.Data
{
    using System;
    using System.Data;
    using System.Globalization;

    /// <summary>
    /// Typed reads of SQLite rows. SQLite stores integers as 64-bit and booleans as 0/1, so values
    /// are converted rather than cast; a NULL reads as the type's default unless a default is given.
    /// </summary>
    public static partial class DataRowUtilities
    {
        private static bool IsNull(DataRow row, string column)
        {
            return row[column] == null || row[column] == DBNull.Value;
        }

        public static int GetInt32(this DataRow row, string column)
        {
            return IsNull(row, column) ? 0 : Convert.ToInt32(row[column], CultureInfo.InvariantCulture);
        }

        public static bool GetBool(this DataRow row, string column)
        {
            if (IsNull(row, column))
            {
                return false;
            }
            object value = row[column];
            string text = value as string;
            if (text != null)
            {
                long number;
                return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number != 0 : bool.Parse(text);
            }
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public static string GetString(this DataRow row, string column)
        {
            return GetString(row, column, null);
        }

        public static string GetString(this DataRow row, string column, string defaultValue)
        {
            return IsNull(row, column) ? defaultValue : Convert.ToString(row[column], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// False when the row has no such column or it is NULL.
        /// </summary>
        public static bool TryGetString(this DataRow row, string column, out string value)
        {
            if (!row.Table.Columns.Contains(column) || IsNull(row, column))
            {
                value = null;
                return false;
            }
            value = Convert.ToString(row[column], CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>
        /// A whole number of percent as a fraction: 25 reads as 0.25.
        /// </summary>
        public static float GetAsPercent(this DataRow row, string column)
        {
            return IsNull(row, column) ? 0f : Convert.ToSingle(row[column], CultureInfo.InvariantCulture) / 100f;
        }

        /// <summary>
        /// Text columns hold dates as SQLite writes them (ISO 8601); numbers are taken as ticks.
        /// </summary>
        public static DateTime GetDateTime(this DataRow row, string column)
        {
            if (IsNull(row, column))
            {
                return default(DateTime);
            }
            object value = row[column];
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            string text = value as string;
            if (text != null)
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            return new DateTime(Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reads a value of <paramref name="enumType"/>: text is matched to a member name (ignoring
        /// case), a number is taken as the member's value. The caller casts the result.
        /// </summary>
        public static object GetEnum(this DataRow row, Type enumType, string column)
        {
            object value = row[column];
            string text = value as string;
            long number;
            if (text != null && !long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                return Enum.Parse(enumType, text.Trim(), true);
            }
            return Enum.ToObject(enumType, Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }
    }
}
