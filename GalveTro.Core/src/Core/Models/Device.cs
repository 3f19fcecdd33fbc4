namespace GalveTro.Core.Models
{
    /// <summary>
    /// This install and its hardware, as sent to the registration API.
    /// </summary>
    public class Device
    {
        public string CustomerCode { get; set; }
        public string DeviceUniqueId { get; set; }
        public string Model { get; set; }
        public string Manufacturer { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Platform { get; set; }
        public string Idiom { get; set; }
        public string Type { get; set; }
    }
}
