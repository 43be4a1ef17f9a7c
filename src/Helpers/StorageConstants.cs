/*
 * Gives the SQLite open flags and the full path of the stations database file inside the app data
 * directory.
 */
using SQLite;

namespace WeltaTix.Helpers
{
    public static class StorageConstants
    {
        public const SQLiteOpenFlags Flags =
            SQLiteOpenFlags.ReadWrite |
            SQLiteOpenFlags.Create |
            SQLiteOpenFlags.SharedCache;

        public static string DatabaseFilename => "stations.db";
        public static string DatabasePath => Path.Combine(FileSystem.AppDataDirectory, DatabaseFilename);
    }
}
