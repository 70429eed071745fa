/*
 * Constructs one object from each of several WPF libraries and discards it, so the runtime loads
 * each of those assemblies before later code needs them.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;

// ReSharper disable ObjectCreationAsStatement

namespace JalmeNia.Wpf.Preload
{
    /// <summary>
    /// Holds no state, so Load can be called more than once; each call creates new throwaway
    /// objects.
    /// </summary>
    public static class Preloader
    {
        /// <summary>
        /// Only the side effects of each constructor matter here, which is why the results go
        /// unassigned.
        /// </summary>
        public static void Load()
        {
            // JalmeNia.Wpf.Extensions library:
            new JalmeNia.Wpf.Extensions.WpfStylesPreload();

            // WpfStyles library:
            new JalmeNia.Wpf.Styles.WpfStylesPreload();

            // JalmeNia.Wpf.Controls library:
            new JalmeNia.Wpf.Controls.Preload();

            // JalmeNia.Wpf.Common library:
            new JalmeNia.Wpf.Common.Preload();

            // Ac.WpfControls.dll library:
            new Ac.WpfControls.IntegerUpDown();

            // TreeListViewControl library:
            new JalmeNia.TreeListViewControl.TreeListViewCustom.TextChangedBehavior();

            // HelpWindow library:
            new JalmeNia.HelpWindow.ToolTipModlessWindow.HelpItem();

            // Microsoft.Xaml.Behaviors library:
            new Microsoft.Xaml.Behaviors.Media.PlaySoundAction();
        }
    }
}
