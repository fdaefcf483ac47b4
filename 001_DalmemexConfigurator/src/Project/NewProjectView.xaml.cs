/*
 * Code-behind for the new-project dialog content: the button click and the double-click both
 * accept the dialog by setting DialogResult to true on the active window, which closes it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using Dalmemex.Configurator.Core;

namespace Dalmemex.Configurator.Project
{
    public partial class NewProjectView : UserControl
    {
        public NewProjectView()
        {
            InitializeComponent();
        }   

        /// <summary>
        /// Finds the one currently active window, which is the dialog hosting this control. Setting
        /// its DialogResult to true closes it with an accepted result. If no window is active,
        /// nothing happens.
        /// </summary>
        private void SetDialogResultOK()
        {
            Window window = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
            if (window != null) window.DialogResult = true;            
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.SetDialogResultOK();
        }

        private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.SetDialogResultOK();
        }
    }
}
