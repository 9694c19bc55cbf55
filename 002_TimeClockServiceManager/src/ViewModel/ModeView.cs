/*
 * Internal, so it is visible only within this assembly; AddDevice is 0 and the default.
 */
namespace TimeClockServiceManager.ViewModel
{
    internal enum ModeView
    {
        AddDevice, EditDevice,
    }
}
