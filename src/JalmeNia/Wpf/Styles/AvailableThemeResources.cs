/*
 * Gathers theme resources: one common set, plus a dictionary keyed by theme type that the
 * constructor fills with light and dark entries.
 */
using System.Collections.Generic;

namespace JalmeNia.Wpf.Styles
{
    internal class AvailableThemeResources
    {
        public IThemeResources? CommonResources { get; set; }

        public Dictionary<ThemeType, IThemeResources> ThemesResources { get; set; } = new Dictionary<ThemeType, IThemeResources>();
        public
        AvailableThemeResources()
        {
            CommonResources = new CommonTheme();
            // Add throws on a duplicate key, so each theme type is registered once.
            ThemesResources.Add(ThemeType.Light, new LightTheme());
            ThemesResources.Add(ThemeType.Dark, new DarkTheme());
        }
    }
}
