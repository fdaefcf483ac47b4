// Stands in for Caliburn.Micro's IWindowManager (WPF platform part, not served), in the synchronous
// form the configurator calls: ShowDialog(rootModel, context, settings) and ShowWindow for the shell.
using System.Collections.Generic;

namespace Caliburn.Micro
{
    /// <summary>
    /// Shows view models in windows.
    /// </summary>
    public interface IWindowManager
    {
        /// <summary>
        /// Shows the view of <paramref name="rootModel"/> (for <paramref name="context"/>) in a modal window.
        /// The settings are set by name on the window (Title, WindowStartupLocation, SizeToContent, ...).
        /// </summary>
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);

        /// <summary>
        /// Shows the view of <paramref name="rootModel"/> in a non-modal window.
        /// </summary>
        void ShowWindow(object rootModel);
    }
}
