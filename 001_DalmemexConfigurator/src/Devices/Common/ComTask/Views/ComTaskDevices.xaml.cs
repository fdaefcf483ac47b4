/*
 * Device list page of a task. A subclass passes the device types it accepts, and the user picks
 * one. Add and Remove go to a remote IO view model's own commands, or through dynamic dispatch to
 * the slave-device commands of any other data context.
 */
using System.Windows;
using System.Windows.Controls;
using Dalmemex.Common;

namespace Dalmemex.Configurator.Devices.Common.ComTask.Views
{
    /// <summary>
    /// The task's "Design.Devices" view names the device types its task accepts.
    /// </summary>
    public partial class ComTaskDevices : UserControl
    {
        protected ComTaskDevices(params DeviceType[] deviceTypes)
        {
            InitializeComponent();
            // With at least one type, the first is preselected, so Add works without an explicit
            // choice.
            this.deviceTypes.ItemsSource = deviceTypes;
            this.deviceTypes.SelectedIndex = 0;
        }

        private void AddDevice_Click(object sender, RoutedEventArgs e)
        {
            DeviceType type = (DeviceType)deviceTypes.SelectedItem;
            // Any other data context must offer AddNewSlaveDeviceCmd(DeviceType); the call is
            // bound only at run time.
            if (DataContext is ComTaskRemoteIOViewModel remoteIO)
            {
                remoteIO.AddNewRemoteIODeviceCmd(type);
            }
            else
            {
                ((dynamic)DataContext).AddNewSlaveDeviceCmd(type);
            }
        }

        private void RemoveDevice_Click(object sender, RoutedEventArgs e)
        {
            // Remove takes no type: remote IO uses its own command, and other contexts remove
            // their selected slave.
            if (DataContext is ComTaskRemoteIOViewModel remoteIO)
            {
                remoteIO.RemoveRemoteIODeviceCmd();
            }
            else
            {
                ((dynamic)DataContext).RemoveSelectedSlaveDeviceCmd();
            }
        }
    }
}
