/*
 * Drives the manager's DevicesViewModel and SettingsViewModel over mocked IDataService and
 * IDialogService, then checks what they hold, enable and report. Before each test the constructor
 * resets shared state: it clears the synchronization context, drops MVVM Light Messenger
 * registrations left by other tests, and sets up DispatcherHelper again on the test thread. Each
 * test then steers the view model through mock setups, through a TaskCompletionSource for a load
 * it must hold back, and through messages on Messenger.Default.
 */
extern alias Manager;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Manager::TimeClockServiceManager.Model;
using Manager::TimeClockServiceManager.Services;
using Manager::TimeClockServiceManager.ViewModel;
using Manager::WinserviceLauncher;
using Moq;
using Xunit;

namespace TimeClock.Tests
{
    /// <summary>
    /// The manager's view models over a data service that answers at once or fails; each await then
    /// goes on in the test's own thread, which plays the UI thread.
    /// </summary>
    public class ManagerViewModelTests
    {
        private readonly Mock<IDataService> _Data = new Mock<IDataService>();
        private readonly Mock<IDialogService> _Dialog = new Mock<IDialogService>();
        private readonly NLog.ILogger _Logger = NLog.LogManager.GetLogger("test");

        public ManagerViewModelTests()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            Messenger.Reset();
            DispatcherHelper.Reset();
            DispatcherHelper.Initialize();
        }

        [Fact]
        public void ADeviceAddedWhenTheListFailedToLoadIsListed()
        {
            // The first load fails with TimeoutException while the view model is built.
            _Data.Setup(d => d.GetDevicesAsync()).ThrowsAsync(new TimeoutException());
            var devices = new DevicesViewModel(_Data.Object, _Dialog.Object, null, _Logger);
            var added = new DeviceModel("Door", "clock1", 4370, 1) { ID = 3 };

            // The setup is swapped before the message, so a reload triggered by AddDevice returns
            // the new device. Devices must then hold it exactly once.
            _Data.Setup(d => d.GetDevicesAsync()).ReturnsAsync(new List<DeviceModel> { added });
            Messenger.Default.Send(added, MessegesToken.AddDevice);

            Assert.Equal(new[] { added }, devices.Devices);
        }

        [Fact]
        public void SettingsUnlockOnceLoadedAndStayUnsavedWhenASaveFails()
        {
            // Keeps GetSynchronizationDataAsync pending, so the test chooses when loading ends.
            var schedule = new TaskCompletionSource<SynchronizationData>();
            _Data.Setup(d => d.GetSettingsDownloadIntervalAsync()).ReturnsAsync(TimeSpan.FromMinutes(90));
            _Data.Setup(d => d.GetSynchronizationDataAsync()).Returns(schedule.Task);
            // Every save of the download interval fails.
            _Data.Setup(d => d.UpdateSettingsDownloadIntervalAsync(It.IsAny<TimeSpan>())).ThrowsAsync(new TimeoutException());
            var tabsEnabled = new List<bool>();
            // Records each TabsEnable message, so the last value sent can be read.
            Messenger.Default.Register<bool>(this, MessegesToken.TabsEnable, tabsEnabled.Add);
            var settings = new SettingsViewModel(_Data.Object, _Dialog.Object, null, _Logger, new Mock<ILauncher>().Object);
            // As the bound Save button does, CanExecute is asked again at each CanExecuteChanged.
            bool? saveEnabled = null;
            settings.SaveCommand.CanExecuteChanged += (s, e) => saveEnabled = settings.SaveCommand.CanExecute(null);

            schedule.SetResult(new SynchronizationData { SynchronizationDayOfWeek = new[] { "MO" }, SynchronizeTimeAt = new TimeSpan(5, 30, 0), SynchronizeTimeWith = VariablesConst.DatabaseServer });
            // Just after loading nothing has changed, so Save is disabled, and the last TabsEnable
            // message turns the tabs on.
            Assert.False(saveEnabled);
            Assert.True(tabsEnabled[tabsEnabled.Count - 1]);

            settings.IsFriday = true;
            // Setting Friday marks a change. The failing save then keeps Save enabled and shows
            // UnableSaveDownloadIntervalDatabase.
            settings.SaveCommand.Execute(null);
            Assert.True(saveEnabled);
            // Cancel goes back to the loaded days, where only Monday was set, so Friday turns off
            // again.
            settings.CancelCommand.Execute(null);
            Assert.False(settings.IsFriday);
            _Dialog.Verify(d => d.ShowError(It.IsAny<string>(), MessegesApp.UnableSaveDownloadIntervalDatabase));
        }
    }
}
