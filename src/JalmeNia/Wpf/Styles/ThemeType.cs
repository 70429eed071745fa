namespace JalmeNia.Wpf.Styles
{
    public enum ThemeType
    {
        /// <summary>
        /// Light is 0, so a default ThemeType means Light.
        /// </summary>
        Light,
        Dark
    }
}
