namespace GalveTro.Core.Models
{
    /// <summary>
    /// An item label's barcode: document code, part master number, brand, condition, warehouse,
    /// bin location, lead time and quantity.
    /// </summary>
    public class ItemScan
    {
        public string cde { get; set; }
        public string pmn { get; set; }
        public string b { get; set; }
        public string c { get; set; }
        public string w { get; set; }
        public string bl { get; set; }
        public int lt { get; set; }
        public int qty { get; set; }
    }
}
