namespace Dalrolin.Unity
{
    using System;
    using System.Data.SQLite;
    using System.IO;
    using UnityEngine;

    /// <summary>
    /// Keeps the game's SQLite database files in the persistent data folder: checks whether one
    /// exists, creates it, replaces it (optionally keeping a backup) and releases the connections
    /// that hold the files open.
    /// </summary>
    public sealed class DatabaseManager
    {
        public enum Databases
        {
            Session
        }

        private const string Extension = ".db";
        private const string BackupExtension = ".bak";

        private static DatabaseManager instance;

        /// <summary>
        /// Created by <see cref="Initialise"/>, or on first use.
        /// </summary>
        public static DatabaseManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DatabaseManager();
                }
                return instance;
            }
        }

        private DatabaseManager()
        {
        }

        /// <summary>
        /// Makes sure the manager exists and the folder the database files live in is there.
        /// </summary>
        public static void Initialise()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            if (instance == null)
            {
                instance = new DatabaseManager();
            }
        }

        public static string GetDatabaseFilePath(Databases database)
        {
            return Path.Combine(Application.persistentDataPath, database + Extension);
        }

        public static bool DoesDatabaseFileExist(Databases database)
        {
            return File.Exists(GetDatabaseFilePath(database));
        }

        /// <summary>
        /// Creates the database file. An existing file is kept unless
        /// <paramref name="destroyExistingDatabase"/> is set; it is then copied to a ".bak" file
        /// first when <paramref name="backupExistingDatabase"/> is set, and deleted. With
        /// <paramref name="justReplaceExistingFiles"/> only existing files are dealt with and no
        /// new empty database is made, so the database no longer exists afterwards.
        /// </summary>
        public static void CreateDatabase(Databases database, bool destroyExistingDatabase = false, bool backupExistingDatabase = false, bool justReplaceExistingFiles = false)
        {
            Initialise();
            string path = GetDatabaseFilePath(database);
            if (File.Exists(path))
            {
                if (!destroyExistingDatabase)
                {
                    return;
                }
                Instance.CleanupConnections();
                if (backupExistingDatabase)
                {
                    File.Copy(path, path + BackupExtension, true);
                }
                File.Delete(path);
            }
            if (justReplaceExistingFiles)
            {
                return;
            }
            SQLiteConnection.CreateFile(path);
            Debugging.Log("[DATABASE MANAGER] Created database " + database + " at " + path, Debugging.MessageTypes.Default);
        }

        /// <summary>
        /// Closes the pooled connections, so no database file stays locked, e.g. before quitting
        /// or replacing a file.
        /// </summary>
        public void CleanupConnections()
        {
            SQLiteConnection.ClearAllPools();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
