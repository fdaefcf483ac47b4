/*
 * Drives a dialog that finds a device over Modbus on UDP and prepares the shared connection for
 * opening its project. Address, port and timeout are read from saved connection settings at
 * construction and are saved again whenever they change. SearchAccessibleDevices opens a temporary
 * master, reads the version reply and fills AccessibleDeviceList. Selecting a device enables the
 * open command, and OpenProjectFromPLC then builds a fresh master and copies the selection into
 * the injected connection. IsWaiting, WaitingMessage and ParamAvailable tell the view when a
 * search is running.
 */
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Common.Res;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Modbus;
using Dalmemex.Modbus.Device;
using Dalmemex.Modbus.Extensions.IXL;
using Dalmemex.Modbus.Helpers;
using Dalmemex.Modbus.Transport;
using NLog;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Dalmemex.Configurator.Workspace.ViewModels
{
  internal class OpenProjectFromPLCViewModel : CfgViewModelBase
  {
    private NLog.Logger logger;
    private readonly IConnection connection;

    private ushort timeout;
    private ushort udpPort;
    private string ipAddress;
    private OnlineAccessableDevice selectedAccessibleDevice;
    private bool paramAvailable;
    private bool isWaiting;
    private string waitingMessage = "";

    /// <summary>
    /// Each change is saved at once; Set returns false for an unchanged value, so assigning the
    /// same timeout again does not save.
    /// </summary>
    public ushort Timeout
    {
      get { return this.timeout; }
      set
      {
        if (this.Set (ref this.timeout, value))
        {
          Properties.Connection.Default.Timeout = this.timeout;
          Properties.Connection.Default.Save ();
        }
      }
    }
    public ushort UdpPort
    {
      get { return udpPort; }
      set
      {
        if (this.Set (ref this.udpPort, value))
        {
          Properties.Connection.Default.UdpPort = this.udpPort;
          Properties.Connection.Default.Save ();
        }
      }
    }
    public string IPAddress
    {
      get { return ipAddress; }
      set
      {
        if (this.Set (ref this.ipAddress, value))
        {
          Properties.Connection.Default.IPAddress = this.ipAddress;
          Properties.Connection.Default.Save ();
        }
      }
    }

    public OnlineAccessableDevice SelectedAccessibleDevice
    {
      get { return this.selectedAccessibleDevice; }
      // Raising a change for the guard property makes the view check again whether the open
      // command is enabled after the selection changes.
      set { if (this.Set (ref this.selectedAccessibleDevice, value)) NotifyOfPropertyChange ("CanOpenProjectFromPLCCmd"); }
    }

    public ObservableCollection<OnlineAccessableDevice> AccessibleDeviceList { get; set; } = new ObservableCollection<OnlineAccessableDevice>();

    public bool ParamAvailable
    {
      get { return this.paramAvailable; }
      set { this.Set (ref this.paramAvailable, value); }
    }

    public bool IsWaiting
    {
      get { return this.isWaiting; }
      set { this.Set (ref this.isWaiting, value); }
    }
    public string WaitingMessage
    {
      get { return this.waitingMessage; }
      set { this.Set (ref this.waitingMessage, value); }
    }

    /// <summary>
    /// Under the Caliburn.Micro Can-prefix convention this guard belongs to the
    /// OpenProjectFromPLCCmd action, so opening stays disabled until a device is selected.
    /// </summary>
    public bool CanOpenProjectFromPLCCmd
    {
      get { return this.SelectedAccessibleDevice != null; }
    }

    public ObservableCollection<string> Log { get; set; } = new ObservableCollection<string> ();

    public OpenProjectFromPLCViewModel (IConnection connection)
    {
      this.connection = connection ?? throw new ArgumentNullException ();

      this.logger = CfgViewModelBase.shell.Logger;

      // Loading goes through the public setters, so any stored value that differs from the field's
      // starting value is written back to settings once.
      this.LoadProperties ();

      this.ParamAvailable = true;
    }

    private void LoadProperties ()
    {
      this.Timeout = Dalmemex.Configurator.Properties.Connection.Default.Timeout;
      this.UdpPort = Dalmemex.Configurator.Properties.Connection.Default.UdpPort;
      this.IPAddress = Dalmemex.Configurator.Properties.Connection.Default.IPAddress;
    }

    public async Task SearchAccessibleDevices ()
    {
      this.WaitingMessage = "Поиск устройств: 0%";
      this.IsWaiting = true;
      this.ParamAvailable = false;

      this.Log.Clear ();
      this.Log.Add ("Запущен поиск устройств.");
      this.logger.Info ("Запущен поиск устройств.");

      if (connection.ModbusMaster != null)
        connection.ModbusMaster.Dispose ();

      this.AccessibleDeviceList.Clear ();

      ModbusTransportUdp modbusTransportUdp = new ModbusTransportUdp ()
      {
        ReadTimeout = this.Timeout
      };

      // A return of 1 from OpenSocket counts as failure: the transport is released and the dialog
      // unlocked, with no log entry and an empty device list.
      if (modbusTransportUdp.OpenSocket (this.IPAddress.ToString (), this.UdpPort) == 1)
      {
        modbusTransportUdp.Dispose ();
        this.ParamAvailable = true;
        this.IsWaiting = false;
        return;
      }

      try
      {
        connection.ModbusMaster = ModbusMasterRtu.Create (modbusTransportUdp);

        byte[] ver = connection.ModbusMaster.GetVer ();
        byte address = ModbusServiceCodes.HostAddress;
        // The first two reply bytes form a big-endian device type; for example, bytes 0x12 and
        // 0x34 give 0x1234. Only a SER_WL1 reply is added, at the host service address and with
        // the over-host flag set to false.
        ushort deviceType = (ushort)((ver[0] << 8 | ver[1]));
        if (deviceType == (ushort)DeviceType.SER_WL1)
          this.AddToAccessibleDeviceList (deviceType, address, false);
      }
      catch (Exception e)
      {
        // A failure while creating the master or reading the version is logged, and the search
        // goes on to its summary with an empty list.
        this.Log.Add (e.ToString ());
        this.logger.Info (e);
      }

      // The search connection is always closed, even after an error or a reply too short for a
      // device type, so opening a project builds its own master.
      this.connection.ModbusMaster.Dispose ();

      this.ParamAvailable = true;

      if (this.AccessibleDeviceList.Count == 0)
      {
        this.Log.Add ("Устройства не найдены.");
        this.logger.Info ("Устройства не найдены");
      }
      else
      {
        foreach (OnlineAccessableDevice device in this.AccessibleDeviceList)
        {
          // Each found device gets a localized message built from its type name, written both to
          // the on-screen log and to the logger.
          string message = string.Format (ResManager.Instance.GetResourceString ("ConnectionView_DeviceFound", CultureManager.Instance.UICulture), DeviceTypeHelper.ToString (device.Type));
          this.Log.Add (message);
          this.logger.Info (message);
        }
      }

      this.Log.Add ("Поиск устройств завершён.");
      this.logger.Info ("Поиск устройств завершён");

      this.ParamAvailable = true;
      this.IsWaiting = false;
    }

    private void AddToAccessibleDeviceList (ushort devType, byte mbAddress, bool overHost)
    {
      // Types that OnlineAccessableDevice does not support are dropped without notice, so a
      // matching reply can still leave the list empty.
      if (OnlineAccessableDevice.IsSupported ((DeviceType)devType))
      {
        OnlineAccessableDevice device = new OnlineAccessableDevice ((DeviceType)devType, mbAddress, overHost);
        this.AccessibleDeviceList.Add (device);
      }
    }

    public bool OpenProjectFromPLCCmd ()
    {
      return this.OpenProjectFromPLC ();
    }

    /// <summary>
    /// Returns false when nothing is selected or the socket does not open. True means the
    /// connection now holds a new master and the selected device's address, type and host flag.
    /// </summary>
    public bool OpenProjectFromPLC ()
    {
      if (this.SelectedAccessibleDevice == null)
        return false;

      // Any ZBus master is disposed and cleared, so the connection is left with a Modbus master
      // and no ZBus master.
      if (connection.ZBusMaster != null)
      {
        connection.ZBusMaster.Dispose ();
        connection.ZBusMaster = null;
      }

      if (connection.ModbusMaster != null)
        connection.ModbusMaster.Dispose ();

      ModbusTransportUdp modbusTransportUdp = new ModbusTransportUdp ()
      {
        ReadTimeout = this.Timeout
      };

      if (modbusTransportUdp.OpenSocket (this.IPAddress, this.UdpPort) == 1)
      {
        modbusTransportUdp.Dispose ();
        return false;
      }

      connection.ModbusMaster = ModbusMasterRtu.Create (modbusTransportUdp);

      this.connection.ModbusAddress = this.SelectedAccessibleDevice.Address;
      this.connection.IPAddress = this.IPAddress;
      this.connection.DeviceType = this.SelectedAccessibleDevice.Type;
      this.connection.OverHost = this.SelectedAccessibleDevice.OverHost;

      return true;
    }
  }
}
