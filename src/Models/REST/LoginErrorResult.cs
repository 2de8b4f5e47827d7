/*
 * Holds a login failure as a numeric error code plus its message.
 */
namespace ServiceTimesheet.App.Native.Models.REST
{
    public class LoginErrorResult
    {
        public int ErrorCode { get; set; }
        public string Error { get; set; }
    }
}
