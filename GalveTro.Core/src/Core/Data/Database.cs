using System.IO;
using SQLite;
using Xamarin.Essentials;

namespace GalveTro.Core.Data
{
    /// <summary>
    /// Opens a database file in the app data folder with the given table made.
    /// </summary>
    internal static class Database
    {
        internal static SQLiteConnection Open<T>(string fileName) where T : new()
        {
            var connection = new SQLiteConnection(Path.Combine(FileSystem.AppDataDirectory, fileName));
            connection.CreateTable<T>();
            return connection;
        }

        /// <summary>
        /// A customer's data lives in "CustomerCode.db3", the file a new registration deletes.
        /// </summary>
        internal static SQLiteConnection OpenCustomer<T>(string customerCode) where T : new() => Open<T>($"{customerCode}.db3");
    }
}
