namespace GalveTro.Core.Models
{
    /// <summary>
    /// The customer and user that a login was accepted for.
    /// </summary>
    public class Customer
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string UserName { get; set; }
        public byte[] Logo { get; set; }
        public string Error { get; set; }
    }
}
