// Stand-in for the host's SDK: the request that the host hands an add-in and the response it
// gets back.
namespace Lenovo.VantageService.Utilities.Contract
{
    public enum ResponseType
    {
        Normal
    }

    public class Request
    {
        public string Contract { get; set; }
        public string Command { get; set; }
        public string Payload { get; set; }
    }

    public class Response
    {
        public int ErrorCode { get; set; }
        public string ErrorDesc { get; set; }
        public string Payload { get; set; }
        public ResponseType Type { get; set; }
    }
}
