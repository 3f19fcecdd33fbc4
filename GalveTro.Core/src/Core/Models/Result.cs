namespace GalveTro.Core.Models
{
    /// <summary>
    /// The API's answer to an update or a process call; Status "error" carries a Message.
    /// </summary>
    public class Result
    {
        public string Status { get; set; }
        public string Message { get; set; }
    }
}
