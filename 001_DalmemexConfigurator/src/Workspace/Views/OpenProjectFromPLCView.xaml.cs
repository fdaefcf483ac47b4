/*
 * Code-behind of the open-from-controller dialog. A button click or a double click both call Open,
 * which closes the host window with OK only when the view model's command succeeds.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dalmemex.Configurator.Workspace.ViewModels;

namespace Dalmemex.Configurator.Workspace.Views
{
    public partial class OpenProjectFromPLCView : UserControl
    {
        public OpenProjectFromPLCView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the connection to the chosen controller and, when that succeeds, closes the dialog with OK.
        /// </summary>
        private void Open()
        {
            // DataContext must be an OpenProjectFromPLCViewModel, or the cast throws. When the
            // command returns false, the dialog stays open.
            if (!((OpenProjectFromPLCViewModel)DataContext).OpenProjectFromPLCCmd())
            {
                return;
            }
            // Setting DialogResult closes a window shown with ShowDialog. SingleOrDefault throws
            // when two windows are active.
            Window window = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
            if (window != null) window.DialogResult = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Open();
        }

        private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.Open();
        }
    }
}
