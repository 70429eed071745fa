using System;
using System.Diagnostics;

namespace Ac.Gui
{
    public static class HttpLinkLauncher
    {
        /// <summary>
        /// Opens an address; by default with the system's opener (its default browser).
        /// </summary>
        internal static Action<string> Launcher = url => Process.Start(url);

        public static void OpenLink(string url)
        {
            Launcher(url);
        }
    }
}
