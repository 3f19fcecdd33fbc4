using SQLite;

namespace GalveTro.Core.DataModels
{
    /// <summary>
    /// The logged-in customer and user, kept in the customer's own database.
    /// </summary>
    public class CustomerRecord
    {
        [PrimaryKey]
        public string CustomerCode { get; set; }
        public int CustomerId { get; set; }
        public string Name { get; set; }
        public string UserName { get; set; }
        public byte[] Logo { get; set; }
    }
}
