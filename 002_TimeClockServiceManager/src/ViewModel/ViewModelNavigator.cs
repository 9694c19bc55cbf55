/*
 * Maps a ViewModelNames value to a view model resolved from the service locator. Only
 * DevicesControl is handled, yielding the TabControlViewModel; any other name throws an Exception.
 */
using System;
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using TimeClockServiceManager.Model;

namespace TimeClockServiceManager.ViewModel
{
    public class ViewModelNavigator
    {
        private readonly IDataService _DataService;
        private TabControlViewModel _DevicesControlViewModel;

        public ViewModelBase CurrentViewModel { get; set; }

        public ViewModelNavigator(IDataService dataService)
        {
            _DataService = dataService;
        }

        public ViewModelBase GoToViewModel(ViewModelNames viewModelName)
        {
            switch (viewModelName)
            {
                case ViewModelNames.DevicesControl:
                    return GetViewModelLazzyInitializing<TabControlViewModel>(_DevicesControlViewModel);
                default:
                    throw new Exception("Invalid ViewModel Name");
            }
        }

        /// <summary>
        /// Returns the given instance if it is not null. Otherwise it resolves T from
        /// ServiceLocator.Current and returns that.
        /// </summary>
        private ViewModelBase GetViewModelLazzyInitializing<T>(ViewModelBase viewModel) where T : ViewModelBase
        {
            if (viewModel == null)
                viewModel = ServiceLocator.Current.GetInstance<T>();

            return viewModel;

        }
    }
}
