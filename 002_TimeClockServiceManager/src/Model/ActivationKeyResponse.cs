/*
 * Plain data holder pairing a status message with an activation code.
 */
namespace TimeClockServiceManager.Model
{
    public class ActivationKeyResponse
    {
        public string Message { get; set; }
        public string ActivationCode { get; set; }
    }
}
