/*
 * Lets the user pick a gas from the list built by Collections.GetGases, starting from the gas id
 * held in preferences. On accept it returns the chosen gas id to the calling page, along with the
 * key and units it was opened with and requestType Mcu. OnNavigatedTo must run before accept,
 * since it stores key and units and sets the selection. Cancel goes back with no parameters.
 */
using Prism.Commands;
using Prism.Navigation;
using DalroNia.Drawing;
using DalroNia.Models;
using DalroNia.Services;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace DalroNia.ViewModels.Popups
{
    /// <summary>
    /// Popup for choosing a gas, preselected from the gas stored in preferences.
    /// </summary>
    public class PpmWPopupViewModel : ViewModelBase
    {
        string _key;
        string _units;
        Calcs.GasViewModel _selectedGas;

        readonly IPreferencesService _preferencesService;

        /// <summary>
        /// Built once per instance when the view model is created; OnNavigatedTo matches the stored
        /// preference against this list by Id.
        /// </summary>
        public List<Calcs.GasViewModel> Gases { get; } = Collections.GetGases(); 

        public ICommand CancelCommand { get; }
        public ICommand AcceptCommand { get; }

        public Calcs.GasViewModel SelectedGas
        {
            get => _selectedGas;
            set => SetProperty(ref _selectedGas, value);
        }

        public PpmWPopupViewModel(INavigationService navigationService, IPreferencesService preferencesService)
            : base(navigationService)
        {
            _preferencesService = preferencesService;
            CancelCommand = new DelegateCommand(OnCancel);
            AcceptCommand = new DelegateCommand(OnAccept);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            _key = (string)parameters["key"];
            // Units are not used here, only carried through to the result.
            _units = (string)parameters["units"];

            // The first gas stands in when no gas matches the stored id, as on the settings page.
            SelectedGas = Gases.FirstOrDefault(g => g.Id == _preferencesService.Gas) ?? Gases.FirstOrDefault();
        }

        /// <summary>
        /// Every gas choice is accepted.
        /// </summary>
        private bool Validate()
        {
            return true;
        }

        private void OnCancel()
        {
            // Goes back with no parameters, so nothing is returned to the caller.
            NavigationService.GoBackAsync();
        }
        private void OnAccept()
        {
            // Validate always passes, so accept returns the current selection straight away.
            if (!Validate())
                return;

            // SelectedGas is null only if nothing was selected, for example when Gases is empty,
            // and reading its Id would then throw.
            var navigationParameters = new NavigationParameters
            {
                { "key", _key },
                { "requestType", RequestType.Mcu },
                { "units", _units },
                { "gas", SelectedGas.Id }
            };

            _ = NavigationService.GoBackAsync(navigationParameters);
        }
    }
}
