/*
 * Plain data holder pairing a license key with its activation code.
 */
namespace TimeClockServiceManager.Model
{
    public class ApplicationId
    {
        public string Key { get; set; }
        public string ActivationCode { get; set; }
    }
}
