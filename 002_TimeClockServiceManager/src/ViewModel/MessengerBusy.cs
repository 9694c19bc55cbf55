using GalaSoft.MvvmLight.Messaging;
using TimeClockServiceManager.Model;

namespace TimeClockServiceManager.ViewModel
{
    /// <summary>
    /// Tells MainViewModel that a load starts (true) or ends (false); it counts them.
    /// </summary>
    public static class MessengerBusy
    {
        public static void SetBusy(bool isBusy)
        {
            Messenger.Default.Send(isBusy, MessegesToken.IsBusy);
        }
    }
}
