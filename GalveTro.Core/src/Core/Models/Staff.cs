namespace GalveTro.Core.Models
{
    /// <summary>
    /// A staff member; Code is the badge's barcode.
    /// </summary>
    public class Staff
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }
}
