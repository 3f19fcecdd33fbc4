/*
 * Reads, inserts and updates order records in the database of the customer whose code is saved in
 * preferences under "CustomerCode". Each call opens its own connection, makes sure the table
 * exists, and closes it when done.
 */
using GalveTro.Core.DataModels;
using Xamarin.Essentials;

namespace GalveTro.Core.Data
{
    /// <summary>
    /// Orders of the customer logged in, in that customer's database.
    /// </summary>
    public class FulfilmentRepository
    {
        /// <summary>
        /// This is read again on each call, so once a login saves a new code, the next call goes to
        /// that customer's file.
        /// </summary>
        static string CustomerCode => Preferences.Get("CustomerCode", string.Empty);

        public FulfilmentRecord Get(string code)
        {
            using (var db = Database.OpenCustomer<FulfilmentRecord>(CustomerCode))
                return db.Find<FulfilmentRecord>(code);
        }

        public void Create(FulfilmentRecord fulfilment)
        {
            using (var db = Database.OpenCustomer<FulfilmentRecord>(CustomerCode))
                db.Insert(fulfilment);
        }

        public void Update(FulfilmentRecord fulfilment)
        {
            using (var db = Database.OpenCustomer<FulfilmentRecord>(CustomerCode))
                db.Update(fulfilment);
        }
    }
}
