/*
 * Three states numbered 0 to 2 by order; default is Trial.
 */
namespace TimeClockServiceManager.Model
{
    public enum ActivationState
    {
        Trial,
        License,
        LicenseIsCorrupted
    }
}
