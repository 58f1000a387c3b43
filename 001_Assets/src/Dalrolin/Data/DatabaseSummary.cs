namespace Dalrolin.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;

    /// <summary>
    /// The structure of a database (its tables and their columns) and what content it carries,
    /// read once when the summary is made.
    /// </summary>
    public sealed class DatabaseSummary
    {
        /// <summary>
        /// What a pack database carries: the number of rows of each table.
        /// </summary>
        public sealed class Contents
        {
            public readonly Dictionary<string, long> RowCounts = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// True when a table whose name mentions scenarios holds rows: such a pack defines
            /// scenarios of its own (a campaign) rather than only adding content.
            /// </summary>
            public bool HasScenarioData
            {
                get
                {
                    foreach (KeyValuePair<string, long> table in RowCounts)
                    {
                        if (table.Value > 0 && table.Key.IndexOf("scenario", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Column names of each table, in table order, keyed by table name (case-insensitive).
        /// </summary>
        public readonly Dictionary<string, List<string>> Tables = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public readonly Contents PackData = new Contents();

        public DatabaseSummary(Database db)
        {
            List<string> names = new List<string>();
            using (SQLiteCommand command = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'", db.Connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    names.Add(reader.GetString(0));
                }
            }

            foreach (string name in names)
            {
                string quoted = "\"" + name.Replace("\"", "\"\"") + "\"";
                List<string> columns = new List<string>();
                using (SQLiteCommand command = new SQLiteCommand("PRAGMA table_info(" + quoted + ")", db.Connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        columns.Add(Convert.ToString(reader["name"]));
                    }
                }
                Tables.Add(name, columns);

                using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM " + quoted, db.Connection))
                {
                    PackData.RowCounts.Add(name, Convert.ToInt64(command.ExecuteScalar()));
                }
            }
        }

        /// <summary>
        /// True when every table of this database is also in the reference with the same columns
        /// (names compared case-insensitively, order ignored). A pack may leave tables out.
        /// </summary>
        public bool MatchesStructure(Database reference)
        {
            DatabaseSummary other = reference.DatabaseSummary;
            foreach (KeyValuePair<string, List<string>> table in Tables)
            {
                List<string> referenceColumns;
                if (!other.Tables.TryGetValue(table.Key, out referenceColumns) || referenceColumns.Count != table.Value.Count)
                {
                    return false;
                }
                HashSet<string> columns = new HashSet<string>(table.Value, StringComparer.OrdinalIgnoreCase);
                if (!columns.SetEquals(referenceColumns))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
