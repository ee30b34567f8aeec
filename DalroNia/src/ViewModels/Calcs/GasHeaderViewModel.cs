/*
 * Supplies header text naming the gas model in use: the natural-gas label when the NaturalGas
 * preference is set, and the ideal-gas label otherwise.
 */
using Prism.Mvvm;
using DalroNia.Resources;
using DalroNia.Services;

namespace DalroNia.ViewModels.Calcs
{
    public class GasHeaderViewModel : BindableBase
    {
        private readonly IPreferencesService _preferencesService;

        /// <summary>
        /// Recomputed on every read, but never raises PropertyChanged, so a preference change
        /// appears only when the binding reads it again.
        /// </summary>
        public string GasLabel
        {
            get
            {
                if(!_preferencesService.NaturalGas)
                    return AppResources.InIdealGasHeaderLabel;
                return AppResources.InNaturalGasHeaderLabel;
            }
        }

        public GasHeaderViewModel(IPreferencesService preferencesService)
        {
            _preferencesService = preferencesService;
        }
    }
}
