namespace GalveTro.Core.Models
{
    /// <summary>
    /// The paired web page's session, read from its token barcode.
    /// </summary>
    public class Session
    {
        public string Token { get; set; }
    }
}
