/*
 * Code-behind for a dialog view. A button click and a double click both close the hosting dialog
 * as accepted, by setting DialogResult to true on whichever application window is active.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dalmemex.Configurator.Devices.Common
{
  /// <summary>
  /// Interaction logic for AddComTaskView.xaml
  /// </summary>
  public partial class AddComTaskView : UserControl
  {
    public AddComTaskView()
    {
      InitializeComponent();
    }

    private void SetDialogResultOK()
    {
      var window = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
      // When no window is active, nothing happens and the dialog stays open.
      if (window != null)
      {
        // WPF accepts a DialogResult only on a window opened with ShowDialog, so this view must be
        // hosted that way.
        window.DialogResult = true;
      }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      SetDialogResultOK();
    }

    private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
    {
      SetDialogResultOK();
    }
  }
}
