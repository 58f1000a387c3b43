namespace Dalrolin.Data
{
    using System;
    using System.Data.SQLite;
    using System.IO;

    /// <summary>
    /// An SQLite database held in memory, opened from the bytes of a database file (a module entry,
    /// a resource) and written back out as such bytes by <see cref="Save"/>. The file the bytes
    /// came from is never kept open.
    /// </summary>
    public sealed class Database : IDisposable
    {
        private DatabaseSummary summary;

        private Database(SQLiteConnection connection, string source)
        {
            Connection = connection;
            Source = source;
        }

        /// <summary>
        /// The name the database was opened under, e.g. its entry name in a module.
        /// </summary>
        public string Source { get; private set; }

        /// <summary>
        /// The open connection to the in-memory copy; loaders query it directly.
        /// </summary>
        public SQLiteConnection Connection { get; private set; }

        public bool Disposed { get; private set; }

        /// <summary>
        /// Built on first use from the tables the database holds.
        /// </summary>
        public DatabaseSummary DatabaseSummary
        {
            get
            {
                if (summary == null)
                {
                    summary = new DatabaseSummary(this);
                }
                return summary;
            }
        }

        /// <summary>
        /// Reads the stream from its current position to its end.
        /// </summary>
        public static Database Open(Stream stream, string source)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return Open(copy.ToArray(), source);
            }
        }

        /// <summary>
        /// Empty bytes give an empty database.
        /// </summary>
        public static Database Open(byte[] data, string source)
        {
            SQLiteConnection memory = new SQLiteConnection("Data Source=:memory:");
            memory.Open();
            if (data != null && data.Length > 0)
            {
                string tempPath = Path.GetTempFileName();
                try
                {
                    File.WriteAllBytes(tempPath, data);
                    using (SQLiteConnection file = new SQLiteConnection("Data Source=" + tempPath + ";Pooling=False"))
                    {
                        file.Open();
                        file.BackupDatabase(memory, "main", "main", -1, null, 0);
                    }
                }
                catch
                {
                    memory.Dispose();
                    throw;
                }
                finally
                {
                    File.Delete(tempPath);
                }
            }
            return new Database(memory, source);
        }

        /// <summary>
        /// Writes the database as the bytes of an SQLite file at the stream's position. The stream
        /// stays open unless <paramref name="closeStream"/> is set.
        /// </summary>
        public void Save(Stream stream, bool closeStream)
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(Source);
            }
            string tempPath = Path.GetTempFileName();
            try
            {
                using (SQLiteConnection file = new SQLiteConnection("Data Source=" + tempPath + ";Pooling=False"))
                {
                    file.Open();
                    Connection.BackupDatabase(file, "main", "main", -1, null, 0);
                }
                byte[] bytes = File.ReadAllBytes(tempPath);
                stream.Write(bytes, 0, bytes.Length);
            }
            finally
            {
                File.Delete(tempPath);
                if (closeStream)
                {
                    stream.Dispose();
                }
            }
        }

        public void Dispose()
        {
            if (Disposed)
            {
                return;
            }
            Connection.Dispose();
            Disposed = true;
        }

        public override string ToString()
        {
            return Source;
        }
    }
}
