/*
 * Plain data holder for the reply to an application registration: a status message and an
 * activation code.
 */
namespace TimeClockServiceManager.Model
{
    public class RegisterApplicationResponse
    {
        public string Message { get; set; }
        public string ActivationCode { get; set; }
    }
}
