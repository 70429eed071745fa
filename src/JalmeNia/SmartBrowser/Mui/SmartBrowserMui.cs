/*
 * Sends localized string lookups and control text setup to the shared Localization helper, passing
 * this assembly with each string request.
 */
using System.Reflection;
using System.Windows.Forms;

namespace JalmeNia.SmartBrowser.Mui;

using System.Runtime.CompilerServices;
using Ac.Mui;

public static class SmartBrowserMui
{
    /// <summary>
    /// Blocks inlining into a caller from another assembly, so GetExecutingAssembly still returns
    /// this assembly.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetString(string mlCode, string defaultValue="")
    {
        return Localization.GetString(Assembly.GetExecutingAssembly(), mlCode, defaultValue);
    }
    public static void SetControlsText(Control container) => Localization.SetControlsText(container);
}
public class SmartBrowserMuiHack
{
    public SmartBrowserMuiHack()
    {
    }
}
