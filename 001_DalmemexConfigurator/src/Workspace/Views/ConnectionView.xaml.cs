/*
 * Code-behind of the connection dialog. Both a button click and a double click run Connect, which
 * closes the host window only when the view model reports success.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dalmemex.Configurator.Workspace.ViewModels;

namespace Dalmemex.Configurator.Workspace.Views
{
    public partial class ConnectionView : UserControl
    {
        public ConnectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Connects to the chosen device and, when that succeeds, closes the dialog with OK.
        /// </summary>
        private void Connect()
        {
            // The cast throws if DataContext is not a ConnectionViewModel. A false result leaves
            // the dialog open for another try.
            if (!((ConnectionViewModel)DataContext).ConnectToAccessibleDeviceCmd())
            {
                return;
            }
            // SingleOrDefault throws if more than one window is active. If none is active, the
            // dialog stays open.
            Window window = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
            if (window != null) window.DialogResult = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Connect();
        }

        private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.Connect();
        }
    }
}
