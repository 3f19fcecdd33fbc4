namespace GalveTro.Core.Models
{
    /// <summary>
    /// A call's outcome: Data when the server answered with success, else the status and body in
    /// Message.
    /// </summary>
    public class Response<T>
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }
}
