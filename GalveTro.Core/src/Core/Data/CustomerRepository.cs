/*
 * Reads, inserts and updates a customer's record in that customer's own database file, chosen by
 * its CustomerCode; each call opens its own connection and closes it when done.
 */
using GalveTro.Core.DataModels;

namespace GalveTro.Core.Data
{
    public class CustomerRepository
    {
        public CustomerRecord Get(string customerCode)
        {
            // Find gives null when no row has this customer code.
            using (var db = Database.OpenCustomer<CustomerRecord>(customerCode))
                return db.Find<CustomerRecord>(customerCode);
        }

        public void Create(CustomerRecord customer)
        {
            using (var db = Database.OpenCustomer<CustomerRecord>(customer.CustomerCode))
                db.Insert(customer);
        }

        public void Update(CustomerRecord customer)
        {
            using (var db = Database.OpenCustomer<CustomerRecord>(customer.CustomerCode))
                db.Update(customer);
        }
    }
}
