/*
 * Drives the language choice: it preselects the language matching the stored culture, shows
 * welcome text and a button label in that language, and on continue saves the choice and
 * broadcasts it. Both texts come from an in-memory table keyed by language id, falling back to the
 * entry under the empty key.
 */
using DalroNia.Events;
using DalroNia.ViewModels.Base;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using DalroNia.Models;
using DalroNia.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalroNia.ViewModels
{
    public class LanguagePageViewModel : BaseViewModel
    {
        private LanguageViewModel _selectedLanguage;
        private IPreferencesService _preferenceService;

        /// <summary>
        /// Item1 is the welcome message and Item2 the button label; the empty key holds the default
        /// English text and must stay, since both lookups fall back to it.
        /// </summary>
        private readonly Dictionary<string, Tuple<string, string>> _textDictionary = new Dictionary<string, Tuple<string, string>>
        {
            {string.Empty, new Tuple<string, string>("Welcome to the DalroNia mobile application. Before we get started, please choose your preferred language:", "Continue") },
            {"fr-FR", new Tuple<string, string>("Bienvenue dans l'application mobile DalroNia. Avant de commencer, choisissez votre langue préférée:", "Continuer") }
        };

        /// <summary>
        /// Example: Id "fr-FR" returns the French message, while an unlisted Id such as "de-DE", or
        /// no selection, returns the default.
        /// </summary>
        public string Message => SelectedLanguage != null && _textDictionary.ContainsKey(SelectedLanguage.Id) ? _textDictionary[SelectedLanguage.Id].Item1 : _textDictionary[string.Empty].Item1;

        public string ContinueLabel => SelectedLanguage != null && _textDictionary.ContainsKey(SelectedLanguage.Id) ? _textDictionary[SelectedLanguage.Id].Item2 : _textDictionary[string.Empty].Item2;

        public LanguageViewModel SelectedLanguage
        {
            get => _selectedLanguage;

            set
            {
                if (_selectedLanguage == value)
                {
                    return;
                }

                _selectedLanguage = value;

                // Message and ContinueLabel depend on the selection, so they are notified too;
                // otherwise bound text would stay in the previous language.
                RaisePropertyChanged(nameof(SelectedLanguage));
                RaisePropertyChanged(nameof(Message));
                RaisePropertyChanged(nameof(ContinueLabel));
            }
        }

        public List<LanguageViewModel> Languages { get; } = Collections.GetLanguages();

        public DelegateCommand ContinueCommand => new DelegateCommand(Continue);

        public LanguagePageViewModel(INavigationService navigationService, IPreferencesService preferenceService, IEventAggregator eventAggregator, IDeviceBannerService deviceBannerService, IOrientationService orientationService)
            : base(navigationService, deviceBannerService, eventAggregator, orientationService)
        {
            _preferenceService = preferenceService;

            LoadData();
        }

        private void LoadData()
        {
            // With no match for the stored culture the first listed language is chosen; an empty
            // list leaves the selection null and the default text showing.
            SelectedLanguage = Languages.FirstOrDefault(l => l.Id == _preferenceService.CultureName) ?? Languages.FirstOrDefault();
        }

        private void Continue()
        {
            // The culture is saved before publishing, so ChangeLanguageEvent handlers can already
            // read the new value from preferences.
            _preferenceService.CultureName = _selectedLanguage.Id;

            _eventAggregator.GetEvent<ChangeLanguageEvent>().Publish(_selectedLanguage.Id);
        }
    }
}
