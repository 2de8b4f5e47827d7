namespace ServiceTimesheet.App.Native.Providers
{
    /// <summary>
    /// Server respnce when login
    /// </summary>
    public class LoginResult
    {
        /// <summary>
        /// Indicates whether the device login was accepted; ErrorMessage holds the server's reason
        /// when it was not.
        /// </summary>
        public bool Succeeded { get; set; }
        public string ErrorMessage { get; set; }
    }
}
