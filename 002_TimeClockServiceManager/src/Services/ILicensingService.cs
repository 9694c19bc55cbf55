/*
 * Declares licence checks: two asynchronous calls and one synchronous local key check.
 */
using System.Threading.Tasks;
using TimeClockServiceManager.ServiceLicenseKey;

namespace TimeClockServiceManager.Services
{
    public interface ILicensingService
    {
        Task<string> ActivationKeyAsync(string key);
        Task<bool> CheckKeyAsync(string encodedAppId);
        bool CheckKeyLocal(string fourthBlockKey);
    }
}
