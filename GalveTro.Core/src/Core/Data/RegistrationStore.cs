/*
 * Keeps this device's registrations in registrations.db3, one row per customer code. Reads run on
 * the caller's thread and return their result directly. Add, Update and Remove run on a pool
 * thread and return a Task to await. Each call opens and closes its own connection.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using GalveTro.Core.Models;

namespace GalveTro.Core.Data
{
    /// <summary>
    /// This device's registrations, keyed by customer code, in a file of their own that outlasts
    /// the customers' databases.
    /// </summary>
    public class RegistrationStore
    {
        const string FileName = "registrations.db3";

        public ObservableCollection<Registration> GetRegistrations()
        {
            // Each call builds a new collection, so edits to it are not saved and later writes do
            // not show up in it.
            using (var db = Database.Open<Registration>(FileName))
                return new ObservableCollection<Registration>(db.Table<Registration>().ToList());
        }

        public Registration GetRegistration(string customerCode)
        {
            using (var db = Database.Open<Registration>(FileName))
                return db.Find<Registration>(customerCode);
        }

        /// <summary>
        /// InsertOrReplace makes Add overwrite an existing registration with the same customer code
        /// instead of failing on the key.
        /// </summary>
        public Task Add(Registration registration) => Task.Run(() =>
        {
            using (var db = Database.Open<Registration>(FileName))
                db.InsertOrReplace(registration);
        });

        public Task Update(Registration registration) => Task.Run(() =>
        {
            using (var db = Database.Open<Registration>(FileName))
                db.Update(registration);
        });

        public Task Remove(Registration registration) => Task.Run(() =>
        {
            // Deletes by primary key, so only the registration's CustomerCode matters here.
            using (var db = Database.Open<Registration>(FileName))
                db.Delete<Registration>(registration.CustomerCode);
        });
    }
}
