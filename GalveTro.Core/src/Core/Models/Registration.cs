using SQLite;

namespace GalveTro.Core.Models
{
    /// <summary>
    /// This device's registration with one customer, as the registration API answers it and as it
    /// is stored with the last login.
    /// </summary>
    public class Registration
    {
        [PrimaryKey]
        public string CustomerCode { get; set; }
        public string Name { get; set; }
        public string APIUrl { get; set; }
        public string APIToken { get; set; }
        public string UserEmail { get; set; }
        public string Password { get; set; }

        [Ignore]
        public string Error { get; set; }
    }
}
