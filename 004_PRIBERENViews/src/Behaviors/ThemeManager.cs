/*
 * Holds the light and dark theme resource dictionaries and records which one is active, both in a
 * static property and in the application settings passed in. The static constructor loads both
 * dictionaries once from pack-relative URIs and starts with the light one. Each instance then
 * applies its constructor's theme argument, and later ChangeTheme calls switch both records
 * together.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Application;
using System;
using System.Windows;

namespace PRIBEREN.Views.Behaviors
{
    public class ThemeManager 
    {
        private static readonly Uri _PRIBERENLightTheme;
        private static readonly Uri _PRIBERENDarkTheme;
        private static readonly ResourceDictionary _LightTheme;
        private static readonly ResourceDictionary _DarkTheme;
        /// <summary>
        /// Static, so the most recent ChangeTheme call on any instance decides its value.
        /// </summary>
        internal static ResourceDictionary ActiveThemeDictionary { get; private set; }

        static ThemeManager()
        {
            _PRIBERENLightTheme = new Uri("/PRIBEREN.Views;component/Resources/Themes/PRIBEREN.LightTheme.xaml", UriKind.Relative);
            _PRIBERENDarkTheme = new Uri("/PRIBEREN.Views;component/Resources/Themes/PRIBEREN.DarkTheme.xaml", UriKind.Relative);

            _LightTheme = new ResourceDictionary { Source = _PRIBERENLightTheme };
            _DarkTheme = new ResourceDictionary { Source = _PRIBERENDarkTheme };
            ActiveThemeDictionary = _LightTheme;
        }
        private readonly ApplicationSettings _Settings;
        public ThemeManager(ApplicationSettings settings, Theme theme = Theme.Light)
        {
            // Checked before ChangeTheme runs, because ChangeTheme writes to this settings object.
            _Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            ChangeTheme(theme);
        }
        public void ChangeTheme(Theme theme)
        {
            switch (theme)
            {
                case Theme.Light:
                        _Settings.ActiveTheme = Theme.Light;
                        ActiveThemeDictionary = _LightTheme;
                    break;
                case Theme.Dark:
                        _Settings.ActiveTheme = Theme.Dark;
                        ActiveThemeDictionary = _DarkTheme;
                    break;
                // Any Theme value other than Light or Dark falls back to the light theme.
                default:
                    _Settings.ActiveTheme = Theme.Light;
                    ActiveThemeDictionary = _LightTheme;
                    break;
            }
        }


    }
}
