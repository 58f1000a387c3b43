using System.Data;
using System.Data.SQLite;

namespace Assets.Scripts.Managers.Data
{
    /// <summary>
    /// Query helpers for the data loaders.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Every row of a table or view, as a table named after it.
        /// </summary>
        public static DataTable PullData(SQLiteConnection con, string tableOrView)
        {
            DataTable table = new DataTable(tableOrView);
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM \"" + tableOrView.Replace("\"", "\"\"") + "\"", con))
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
            {
                adapter.Fill(table);
            }
            return table;
        }
    }
}
