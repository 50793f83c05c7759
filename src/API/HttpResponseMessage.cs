namespace Mosaik.FrontEnd.API
{
    /// <summary>A server's answer as the front end reads it: the status code and the text.</summary>
    public sealed class HttpResponseMessage
    {
        public int StatusCode { get; set; }
        public string Text { get; set; }
        public bool IsSuccessStatusCode => StatusCode >= 200 && StatusCode < 300;
    }
}
