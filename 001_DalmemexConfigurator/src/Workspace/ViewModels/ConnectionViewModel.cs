/*
 * Runs the connection screen. It keeps the link settings (connection type, serial port, baud rate,
 * timeout, IP address, UDP port) in step with the saved application settings. It also searches for
 * devices over the chosen link and opens a connection to the selected one. Searches run as
 * background tasks. Each device they find is posted to the UI thread through the dispatcher, where
 * it joins both the visible list and the persisted recent-device list. Transports are stored on
 * the shared IConnection, so searches, connects and the clock check reuse and dispose the same
 * ModbusMaster, ZBusMaster or S7Client. StopCheckConnection runs before a search or a type change,
 * so the 500 ms clock-reading timer stops before the master it uses is replaced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using NLog;
using Dalmemex.Common;
using Dalmemex.Common.Res;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Modbus;
using Dalmemex.Modbus.Device;
using Dalmemex.Modbus.Extensions.Clp;
using Dalmemex.Modbus.Extensions.CLP2;
using Dalmemex.Modbus.Extensions.IXL;
using Dalmemex.Modbus.Helpers;
using Dalmemex.Modbus.Transport;
using Dalmemex.ZBUS;
using Dalmemex.ZBUS.Device;
using Dalmemex.Configurator.Properties;
using Sharp7;

namespace Dalmemex.Configurator.Workspace.ViewModels
{
    /// <summary>
    /// Most settings properties follow one pattern: when Set reports a change, the new value is
    /// written to Properties.Connection.Default and saved at once. A selection made in the view is
    /// therefore persisted immediately.
    /// </summary>
    internal class ConnectionViewModel : CfgViewModelBase
    {
        /// <summary>
        /// Created only for a Modbus RTU scan and disposed and nulled when that scan returns.
        /// CancelSearch and CanCloseAsync can therefore cancel only that scan; for the other types
        /// it stays null.
        /// </summary>
        private CancellationTokenSource cts;
        private Logger logger;
        /// <summary>
        /// Shared connection state. Searches and connects put their masters, the device address,
        /// device type, host flag and IP address here.
        /// </summary>
        private readonly IConnection connection;
        /// <summary>
        /// Mirror of AccessibleDeviceList that is written back to the RecentDeviceCollection
        /// setting after every added device.
        /// </summary>
        private RecentDevices recentDevices;

        /// <summary>
        /// Baud rate choices offered for ZBus. The list is static, so all instances share it.
        /// </summary>
        private static readonly List<BaudrateCodes> zbusBaudrateCollection =  new List<BaudrateCodes>()
        { 
            BaudrateCodes.Zbus9600, 
            BaudrateCodes.Zbus57600,
            BaudrateCodes.Zbus115200,
            BaudrateCodes.Zbus1Mbps
        };
        /// <summary>
        /// Baud rate choices for the serial Modbus types; each is turned into a numeric rate
        /// through ToBaudrate when a transport is opened.
        /// </summary>
        private static readonly List<BaudrateCodes> bpsBaudrateCollection = new List<BaudrateCodes>()
        { 
            BaudrateCodes.Bps2400, 
            BaudrateCodes.Bps2880, 
            BaudrateCodes.Bps4800,
            BaudrateCodes.Bps7200,
            BaudrateCodes.Bps9600,
            BaudrateCodes.Bps14400,
            BaudrateCodes.Bps19200,
            BaudrateCodes.Bps28800,
            BaudrateCodes.Bps38400,
            BaudrateCodes.Bps57600,
            BaudrateCodes.Bps76800,
            BaudrateCodes.Bps115200,
            BaudrateCodes.Bps230400,
            BaudrateCodes.Bps460800,
            BaudrateCodes.Bps1Mbps
        };

        /// <summary>
        /// The Serial entry is handled by the S7 search, which connects to IPAddress rather than to
        /// the selected serial port.
        /// </summary>
        private static readonly List<ConnectionType> connectionTypeCollection = new List<ConnectionType>()
        {
            ConnectionType.ZBus,
            ConnectionType.Serial,
            ConnectionType.ModbusRTU,
            ConnectionType.ModbusASCII,
            ConnectionType.Ethernet
        };

        public List<ConnectionType> ConnectionTypeCollection
        {
            get
            {
                return connectionTypeCollection;
            }
        }

        public List<BaudrateCodes> ZBusBaudrateCollection
        { 
            get
            {
                return zbusBaudrateCollection;
            } 
        }

        public List<BaudrateCodes> BPSBaudrateCollection
        { 
            get
            {
                return bpsBaudrateCollection;
            } 
        }

        /// <summary>
        /// Initial title of the check button; StopCheckConnection restores this same text.
        /// </summary>
        private string checkButtonTitle = "Проверка связи";

        private ConnectionType type;
        public ConnectionType Type
        {
            get { return type; }
            set
            {
                // Switching type discards everything found over the previous link: the log and the
                // device list are cleared. The selection becomes null, because FirstOrDefault of
                // the now empty list is null. StopCheckConnection disposes the masters.
                if (Set<ConnectionType>(ref type, value, "Type"))
                {
                    Log.Clear();
                    AccessibleDeviceList.Clear();
                    SelectedAccessibleDevice = AccessibleDeviceList.FirstOrDefault();
                    Properties.Connection.Default.Type = type;
                    Properties.Connection.Default.Save();
                    StopCheckConnection();
                }
            }
        }

        private string selectedSerialPortName;
        public string SelectedSerialPortName
        {
            get { return selectedSerialPortName; }
            set 
            {
                if (Set<string>(ref selectedSerialPortName, value, "SelectedSerialPortName"))
                {
                    Properties.Connection.Default.SelectedSerialPortName = selectedSerialPortName;
                    Properties.Connection.Default.Save();
                }
            }
        }

        private BaudrateCodes baudrateCode;
        public BaudrateCodes BaudrateCode
        {
            get { return baudrateCode; }
            set
            {
                if (Set<BaudrateCodes>(ref baudrateCode, value, "BaudrateCode"))
                {
                    Properties.Connection.Default.BaudrateCode = baudrateCode;
                    Properties.Connection.Default.Save();
                }
            }
        }

        private bool isOneSlave;
        public bool IsOneSlave
        {
            get { return isOneSlave; }
            set
            {
                if (Set<bool>(ref isOneSlave, value, "IsOneSlave"))
                {
                    Properties.Connection.Default.IsOneSlave = isOneSlave;
                    Properties.Connection.Default.Save();
                }
            }
        }

        /// <summary>
        /// Copied into ReadTimeout of each transport. The RTU scan overrides it with 200 during the
        /// address loop and then restores it.
        /// </summary>
        private ushort timeout;
        public ushort Timeout
        {
            get { return timeout; }
            set
            {
                if (Set<ushort>(ref timeout, value, "Timeout"))
                {
                    Properties.Connection.Default.Timeout = timeout;
                    Properties.Connection.Default.Save();
                }
            }
        }

        private string argument;
        public string Argument
        {
            get { return argument; }
            set
            {
                if (Set<string>(ref argument, value, "Argument"))
                {
                    Properties.Connection.Default.Argument = argument;
                    Properties.Connection.Default.Save();
                }
            }
        }

        /// <summary>
        /// Port for the UDP socket used by Ethernet searches and connects.
        /// </summary>
        private ushort udpPort;
        public ushort UdpPort
        {
            get { return udpPort; }
            set
            {
                if (Set<ushort>(ref udpPort, value, "UdpPort"))
                {
                    Properties.Connection.Default.UdpPort = udpPort;
                    Properties.Connection.Default.Save();
                }
            }
        }

        /// <summary>
        /// Used as the UDP host for Ethernet and as the PLC address for the S7 search under the
        /// Serial type.
        /// </summary>
        private string ipAddress;
        public string IPAddress
        {
            get { return ipAddress; }
            set
            {
                if (Set<string>(ref ipAddress, value, "IPAddress"))
                {
                    Properties.Connection.Default.IPAddress = ipAddress;
                    Properties.Connection.Default.Save();
                }
            }
        }

        private OnlineAccessableDevice selectedAccessibleDevice;
        public OnlineAccessableDevice SelectedAccessibleDevice
        {
            get { return selectedAccessibleDevice; }
            set
            {
                // CanConnectToAccessibleDeviceCmd is derived from this value, so its change is
                // announced as well and readers of it see the new result.
                if (Set<OnlineAccessableDevice>(ref selectedAccessibleDevice, value, "SelectedAccessibleDevice"))
                {
                    NotifyOfPropertyChange("CanConnectToAccessibleDeviceCmd");
                }
            }
        }

        /// <summary>
        /// False while a search runs; the return paths of SearchAccessibleDevices set it back to
        /// true.
        /// </summary>
        private bool paramAvailable;
        public bool ParamAvailable
        {
            get { return paramAvailable; }
            set { Set<bool>(ref paramAvailable, value, "ParamAvailable"); }
        }

        public string CheckButtonTitle
        {
            get { return checkButtonTitle; }
            set { Set(ref checkButtonTitle, value, "CheckButtonTitle"); }
        }

        private bool showTime;
        public bool ShowTime
        {
            get { return showTime; }
            set { Set(ref showTime, value, "ShowTime"); }
        }

        /// <summary>
        /// 1 after a clock read produced a valid date. It is 0 after a failed read and after
        /// checking stops.
        /// </summary>
        private int onlineStatus;
        public int OnlineStatus
        {
            get { return onlineStatus; }
            set { Set(ref onlineStatus, value, "OnlineStatus"); }
        }

        /// <summary>
        /// DateTime.MinValue marks that no reading exists yet; StopCheckConnection resets Time to
        /// it.
        /// </summary>
        private DateTime time = DateTime.MinValue;
        public DateTime Time
        {
            get { return time; }
            set { Set(ref time, value, "Time"); }
        }

        /// <summary>
        /// Starts empty. LoadProperties replaces it with the recent devices saved from earlier
        /// searches.
        /// </summary>
        public ObservableCollection<OnlineAccessableDevice> AccessibleDeviceList { get; set; } = new ObservableCollection<OnlineAccessableDevice>();

        public ObservableCollection<string> Log { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// Filled by GetAvailableSerialPortNames. It is not refreshed when ports appear or vanish
        /// until that method runs again.
        /// </summary>
        public ObservableCollection<string> AvailableSerialPortNames { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// True once a device is selected. ConnectToAccessibleDevice also returns false without a
        /// selection.
        /// </summary>
        public bool CanConnectToAccessibleDeviceCmd
        {
            get
            {
                return SelectedAccessibleDevice != null;
            }
        }

        /// <summary>
        /// Progress value that RescanNet reads from the host's detection poll; its while loop ends
        /// once the value reaches 100.
        /// </summary>
        private byte pollProgress;
        public byte PollProgress
        {
            get { return pollProgress; }
            set
            {
                Set(ref pollProgress, value, "PollProgress");
            }
        }

        /// <summary>
        /// When true, an ASCII search with several slaves, or an Ethernet search that reaches a
        /// CPU2 host, runs RescanNet with a detection run before the IDs are read.
        /// </summary>
        private bool reScan;
        public bool ReScan
        {
            get { return reScan; }
            set
            {
                Set(ref reScan, value, "ReScan");
            }
        }

        /// <summary>
        /// Set at the start of a search and cleared when it ends or bails out.
        /// </summary>
        private bool isWaiting;
        public bool IsWaiting
        {
            get { return isWaiting; }
            set
            {
                Set(ref isWaiting, value, "IsWaiting");
            }
        }

        /// <summary>
        /// Progress text written from the background search threads as well as from the UI thread.
        /// </summary>
        private string waitingMessage="";
        public string WaitingMessage
        {
            get { return waitingMessage; }
            set
            {
                Set(ref waitingMessage, value, "WaitingMessage");
            }
        }

        /// <summary>
        /// Toggle for CheckConnectionCmd. It is set before the connect attempt, so a failed connect
        /// leaves it true and the next call stops instead of retrying.
        /// </summary>
        private bool checkState = false;

        /// <summary>
        /// Created anew on each successful check start; StopCheckConnection only stops it.
        /// </summary>
        private DispatcherTimer dispatcherTimer = null;

        /// <summary>
        /// A value of 1 makes the timer tick poll the detection progress. Any other value,
        /// including the default 0, makes it read the device clock.
        /// </summary>
        byte operType;

        public ConnectionViewModel(IConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException();
            }
            // connection and logger are assigned before LoadProperties because setting Type there
            // can run StopCheckConnection and Disconnect, which reach connection.
            this.connection = connection;
            logger = shell.Logger;
            LoadProperties();
            GetAvailableSerialPortNames();
            // The settings start editable; a search clears this while it runs.
            ParamAvailable = true;
        }

        private void LoadProperties()
        {
            // Type is set before the device list is loaded. Its setter clears
            // AccessibleDeviceList, so loading the recent devices last keeps them.
            Type = Properties.Connection.Default.Type;

            SelectedSerialPortName = Properties.Connection.Default.SelectedSerialPortName;
            var portNames = SerialPort.GetPortNames();
            if (portNames != null)
            {
                // A saved port that is not present now is replaced with the first current one, or
                // with null when the array is empty, since FirstOrDefault yields null. Example:
                // saved COM5 with COM1 and COM3 present gives COM1.
                if (!portNames.Contains(SelectedSerialPortName))
                {
                    SelectedSerialPortName = portNames.FirstOrDefault();
                }
            }
            else
            {
                SelectedSerialPortName = "";
            }

            BaudrateCode = Properties.Connection.Default.BaudrateCode;

            IsOneSlave = Properties.Connection.Default.IsOneSlave;

            Timeout = Properties.Connection.Default.Timeout;

            Argument = Properties.Connection.Default.Argument;

            UdpPort = Properties.Connection.Default.UdpPort;

            IPAddress = Properties.Connection.Default.IPAddress;

            // The recent list saved by earlier searches is shown until the next search clears it.
            recentDevices = new RecentDevices(Properties.Connection.Default.RecentDeviceCollection);
            AccessibleDeviceList = new ObservableCollection<OnlineAccessableDevice>(recentDevices.GetRecentDeviceList());
        }

        /// <summary>
        /// Writes the whole recent list back and saves the settings. It is called after each
        /// addition, so a scan that finds n devices saves n times.
        /// </summary>
        private void SaveRecentDeviceList()
        {
            Properties.Connection.Default.RecentDeviceCollection = recentDevices.GetRecentDeviceList();
            Properties.Connection.Default.Save();
        }

        /// <summary>
        /// Rebuilds the port list from scratch. The selected port name is left unchanged even if
        /// that port is no longer listed.
        /// </summary>
        public void GetAvailableSerialPortNames()
        {
            AvailableSerialPortNames.Clear();
            foreach (var item in SerialPort.GetPortNames())
            {
                AvailableSerialPortNames.Add(item);
            }
        }

        /// <summary>
        /// Device types that OnlineAccessableDevice does not support are dropped silently; they
        /// reach neither the visible list nor the saved recent list. Background searches call this
        /// only through Dispatcher.BeginInvoke.
        /// </summary>
        private void AddToAccessibleDeviceList(ushort devType, byte mbAddress, bool overHost)
        {
            if (OnlineAccessableDevice.IsSupported((DeviceType)devType))
            {
                OnlineAccessableDevice device = new OnlineAccessableDevice((DeviceType)devType, mbAddress, overHost);
                AccessibleDeviceList.Add(device);
                recentDevices.AddRecentDevice(device);
                SaveRecentDeviceList();
            }
        }

        private void ClearAccessibleDeviceList()
        {
            // Clears both the recent store and the visible list. The saved setting is rewritten
            // only on the next addition.
            recentDevices.Clear();
            AccessibleDeviceList.Clear();
        }

        /// <summary>
        /// Returns false only when the ZBus master cannot be created on the selected port.
        /// Otherwise it listens for 10 seconds and returns true whether or not any slave was seen.
        /// </summary>
        private Task<bool> SearchAccessibleDevicesZBus()
        {
            return Task<bool>.Factory.StartNew(() =>
                {
                    try
                    {
                        connection.ZBusMaster = new ZBusMaster(SelectedSerialPortName, BaudrateCode.ToBaudrate());
                    }
                    catch (ZBusException)
                    {
                        return false;
                    }
                    // Runs on whatever thread the master raises the event on. A clear is queued
                    // first and then one add per active slave, all at Normal priority, so the UI
                    // thread applies them in that order. The list therefore ends up matching the
                    // latest live list.
                    EventHandler<ZBusMasterSlaveLiveListChangedEventArgs> slaveLiveListChanged = (sender, args) =>
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                                {
                                    ClearAccessibleDeviceList();
                                }));
                            foreach (var item in connection.ZBusMaster.ActiveSlaveList)
                            {
                                // The device type is built from two diagnostic bytes, DiagByte5
                                // high and DiagByte6 low: 0x12 and 0x34 give 0x1234.
                                ushort devType = (ushort)(item.DiagByte5 << 8 | item.DiagByte6);
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                                    {
                                        AddToAccessibleDeviceList(devType, item.Address,false);
                                    }));
                            }
                        };
                    connection.ZBusMaster.SlaveLiveListChanged += slaveLiveListChanged;
                    TimeSpan duration;
                    DateTime startTime = DateTime.Now;
                    // A 10 second listening window (1e4 ms), sampled every 100 ms. After 2500 ms
                    // the message shows (int)(2500 / 1e4 * 100) = 25%.
                    do
                    {
                        duration = DateTime.Now.Subtract(startTime);
                        WaitingMessage = string.Format("Поиск устройств: {0}%", (int)(duration.TotalMilliseconds / 1e4 * 100));
                        Thread.Sleep(100);
                    } while (duration.TotalMilliseconds < 1e4);
                    // Unsubscribing before disposal keeps later events from reaching the handler.
                    // Setting the field to null lets ConnectToAccessibleDevice and Disconnect skip
                    // this master.
                    connection.ZBusMaster.SlaveLiveListChanged -= slaveLiveListChanged;
                    connection.ZBusMaster.Dispose();
                    connection.ZBusMaster = null;
                    return true;
                });
        }

        /// <summary>
        /// Awaitable wrapper; the work itself runs on the task started by
        /// SearchAccessibleDevicesZBus.
        /// </summary>
        private async Task<bool> SearchAccessibleDevicesZBusAsync()
        {
            return await SearchAccessibleDevicesZBus();
        }

        /// <summary>
        /// Connects to a PLC at IPAddress with rack 0 and slot 0, and reads CPU info. It returns
        /// true when the PLC answers; the ZBus listening loop below is not for this path.
        /// </summary>
        private Task<bool> SearchAccessibleDevicesS7()
        {
            return Task<bool>.Factory.StartNew(() =>
            {
                connection.S7Client = new S7Client();
                connection.S7Client.SetConnectionType(S7Client.CONNTYPE_PG);
                connection.S7Client.SetConnectionParams(this.IPAddress.ToString(), 0, 0);
                // Sharp7's Connect returns 0 on success. Any other code clears the client from
                // connection and reports failure.
                if (connection.S7Client.Connect() != 0)
                {
                    connection.S7Client = null;
                    return false;
                }
                S7Client.S7CpuInfo info = new S7Client.S7CpuInfo();
                // The filled CPU info is not used further here; the method answers only whether
                // the PLC responded.
                connection.S7Client.GetCpuInfo(ref info);
                return true;
                EventHandler<ZBusMasterSlaveLiveListChangedEventArgs> slaveLiveListChanged = (sender, args) =>
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                    {
                        ClearAccessibleDeviceList();
                    }));
                    foreach (var item in connection.ZBusMaster.ActiveSlaveList)
                    {
                        ushort devType = (ushort)(item.DiagByte5 << 8 | item.DiagByte6);
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                        {
                            AddToAccessibleDeviceList(devType, item.Address,false);
                        }));
                    }
                };
                connection.ZBusMaster.SlaveLiveListChanged += slaveLiveListChanged;
                TimeSpan duration;
                DateTime startTime = DateTime.Now;
                do
                {
                    duration = DateTime.Now.Subtract(startTime);
                    WaitingMessage = string.Format("Поиск устройств: {0}%", (int)(duration.TotalMilliseconds / 1e4 * 100));
                    Thread.Sleep(100);
                } while (duration.TotalMilliseconds < 1e4);
                connection.ZBusMaster.SlaveLiveListChanged -= slaveLiveListChanged;
                connection.ZBusMaster.Dispose();
                connection.ZBusMaster = null;
                return true;
            });
        }

        private async Task<bool> SearchAccessibleDevicesS7Async()
        {
            return await SearchAccessibleDevicesS7();
        }

        /// <summary>
        /// Polls every Modbus address from 0 up to maxAddress, one request at a time. For the loop
        /// the read timeout is cut to 200 and Retries set to 1; both are put back after the loop
        /// completes. Returns false if the port cannot be opened or the scan is cancelled.
        /// </summary>
        private Task<bool> SearchAccessibleDevicesToModule(CancellationToken ct)
        {
            return Task<bool>.Factory.StartNew(() =>
                {
                    ModbusTransportSerial mbTransport = null;
                    try
                    {
                        // Any exception while opening the serial port ends the search with false
                        // before a master exists.
                        mbTransport = new ModbusTransportSerial(SelectedSerialPortName, BaudrateCode.ToBaudrate());
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                    mbTransport.ReadTimeout = Timeout;
                    connection.ModbusMaster = ModbusMasterRtu.Create(mbTransport);
                    int maxAddress;
                    // IsOneSlave widens the range to 0xFD (253) instead of 0xEF (239).
                    if (IsOneSlave)
                    {
                        maxAddress = 0xFD;
                    }
                    else
                    {
                        maxAddress = 0xEF;
                    }

                    mbTransport.ReadTimeout = 200;
                    int retries = mbTransport.Retries;
                    mbTransport.Retries = 1;
                    for (int addr = 0x00; addr <= maxAddress; addr++)
                    {

                        // Cancellation is checked once per address, so CancelSearch takes effect
                        // before the next request. The message is logged on the UI thread.
                        if (ct.IsCancellationRequested)
                        {
                            string msg = "Поиск прерван";
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                            {
                                WriteToLog(msg);
                            }));
                            return false;
                        }

                        // Example: addr 126 with maxAddress 239 gives (int)(126 / 239.0 * 100) =
                        // 52%; the last address gives 100%.
                        WaitingMessage = string.Format("Поиск устройств: {0}%", (int)(addr / (double)maxAddress * 100));
                        try
                        {
                            byte mbAddress;
                            byte ver;
                            // Addresses that do not answer throw ModbusException, caught below, so
                            // only responders reach the list. The address GetID reports back is
                            // used for the entry rather than the loop counter.
                            ModbusMasterClp.GetID(connection.ModbusMaster, (byte)addr, out mbAddress, out ver);
                            ushort devType = 0;
                            // For version 120 a module configuration byte fills the low half of
                            // the type; otherwise the low half is 0. Example: version 120 with
                            // configuration 0x03 gives 0x7803, and version 60 gives 0x3C00.
                            if (ver == 120)
                            {
                                byte cfg = ModbusMasterClp2.GetModuleConfig(connection.ModbusMaster, mbAddress)[0];
                                devType = (ushort)(ver << 8 | cfg);
                            }
                            else
                            {
                                devType = (ushort)(ver << 8 | 0);
                            }
                            // mbAddress and devType are declared inside the loop body, so each
                            // queued lambda keeps its own values while the loop moves on.
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                                {
                                    AddToAccessibleDeviceList(devType, mbAddress,false);
                                }));
                        }
                        catch (ModbusException)
                        {
                        }                        
                    }
                    // The settings changed for the scan are restored and the master is released,
                    // leaving connection.ModbusMaster null for the next connect.
                    mbTransport.ReadTimeout = Timeout;
                    mbTransport.Retries = retries;
                    connection.ModbusMaster.Dispose();
                    connection.ModbusMaster = null;
                    return true;
                });
        }

        private async Task<bool> SearchAccessibleDevicesToModuleAsync(CancellationToken ct)
        {
            return await SearchAccessibleDevicesToModule(ct);
        }
        
        /// <summary>
        /// Entry point for the search command, running on the UI thread. It awaits the background
        /// search for the chosen type, then writes a summary of the listed devices to the log.
        /// </summary>
        public async Task SearchAccessibleDevices()
        {
            WaitingMessage = "Поиск устройств: 0%";
            IsWaiting = true;
            // The clock check has to stop before a search reuses the port. StopCheckConnection
            // also disposes the Modbus and ZBus masters.
            StopCheckConnection();
            ParamAvailable = false;

            Log.Clear();
            WriteToLog("Запущен поиск устройств.");

            // Any master left from an earlier connect is disposed before a search opens the port
            // again.
            if (connection.ModbusMaster != null)
            {
                connection.ModbusMaster.Dispose();
            }

            // The recent store is emptied along with the visible list, so devices found now
            // replace the saved recent devices as they are added.
            recentDevices.Clear();
            AccessibleDeviceList.Clear();

            if (Type == ConnectionType.ZBus)
            {
                // The boolean result is not used. If the port cannot be opened, the list stays
                // empty and the summary below reports that no devices were found.
                await SearchAccessibleDevicesZBusAsync();
            }
            else if (Type == ConnectionType.Serial)
            {
                // A PLC has no device type to list, so one that answers is reported in the log.
                if (await SearchAccessibleDevicesS7Async())
                {
                    WriteToLog(string.Format(ResManager.Instance.GetResourceString("ConnectionView_DeviceFound", CultureManager.Instance.UICulture), IPAddress));
                    WriteToLog("Поиск устройств завершён.");
                    ParamAvailable = true;
                    IsWaiting = false;
                    return;
                }
            }
            else if (Type == ConnectionType.ModbusRTU)
            {
                // The token source exists only for this scan, so cancel requests reach it only
                // during this await.
                cts = new CancellationTokenSource();
                await SearchAccessibleDevicesToModuleAsync(cts.Token);
                cts.Dispose();
                cts = null;
            }
            else if (Type == ConnectionType.ModbusASCII)
            {
                ModbusTransportSerial mbTransport = null;
                try
                {
                    mbTransport = new ModbusTransportSerial(SelectedSerialPortName, BaudrateCode.ToBaudrate());
                }
                catch (Exception)
                {
                    ParamAvailable = true;
                    IsWaiting = false;
                    return;
                }
                finally
                {
                    IsWaiting = false;
                    ParamAvailable = true;
                }
                
                mbTransport.ReadTimeout = Timeout;
                connection.ModbusMaster = ModbusMasterRtu.Create(mbTransport);
                // With a single slave the device is asked for its version directly and listed at
                // address 1, with the version byte as the high byte of the type: version 0x3C
                // gives 0x3C00.
                if (IsOneSlave)
                {
                    try
                    {
                        byte[] info = connection.ModbusMaster.GetVer();
                        byte mbAddress = 1;
                        ushort devType = (ushort)(info[0] << 8 | 0);
                        AddToAccessibleDeviceList(devType, mbAddress,false);
                    }
                    catch (Exception ex)
                    {
                        Log.Add(ex.ToString());
                        logger.Info(ex);
                    }
                    
                }
                else
                {
                    // With several slaves, devices are listed only when ReScan is set. RescanNet
                    // runs on a separate task and posts what it finds through the dispatcher. An
                    // exception it throws surfaces at the await and lands in the catch below.
                    if (ReScan)
                    {
                        try
                        {
                            Task rescanTask = new Task(RescanNet);
                            rescanTask.Start();
                            await rescanTask;
                        }
                        catch (Exception)
                        {
                            IsWaiting = false;
                        }
                    }
                    connection.ModbusMaster.Dispose();
                }
                ParamAvailable = true;
            }
            else if (Type == ConnectionType.Ethernet)
            {
                // Ethernet needs no serial port: a UDP socket to IPAddress and UdpPort carries the
                // Modbus frames. An OpenSocket result other than 1 continues as opened.
                ModbusTransportUdp mbUdpTransport = new ModbusTransportUdp();
                mbUdpTransport.ReadTimeout = Timeout;
                if (mbUdpTransport.OpenSocket(IPAddress.ToString(), UdpPort) != 1)
                {
                    try
                    {
                        connection.ModbusMaster = ModbusMasterRtu.Create(mbUdpTransport);
                        byte[] info = connection.ModbusMaster.GetVer();
                        // The host itself is listed at ModbusServiceCodes.HostAddress, with
                        // info[0] taken as its device type as it stands. Only a CPU2 host can
                        // trigger a rescan of the modules behind it.
                        byte mbAddress = ModbusServiceCodes.HostAddress;
                        ushort devType = info[0];
                        if (devType == (ushort)DeviceType.CPU2)
                        {
                            if (ReScan)
                            {
                                try
                                {
                                    Task rescanTask = new Task(RescanNet);
                                    rescanTask.Start();
                                    await rescanTask;
                                }
                                catch (Exception)
                                {
                                    IsWaiting = false;
                                }
                            }
                        }
                        AddToAccessibleDeviceList(devType, mbAddress,false);
                    }
                    catch(Exception ex)
                    {
                        Log.Add(ex.ToString());
                        logger.Info(ex);
                    }
                    connection.ModbusMaster.Dispose();
                    ParamAvailable = true;
                }
                else
                {
                    WriteToLog(Dalmemex.Common.Res.ResManager.Instance.GetResourceString("Info_FailConnToHost"));
                    mbUdpTransport.Dispose();
                    ParamAvailable = true;
                    IsWaiting = false;
                    return;
                }
            }

            //Конечные действия
            if (AccessibleDeviceList.Count == 0)
            {
                WriteToLog("Устройства не найдены.");
            }
            else
            {
                foreach (var device in AccessibleDeviceList)
                {
                    // Each listed device is reported by its type name through the localized
                    // ConnectionView_DeviceFound format.
                    string msg = string.Format(ResManager.Instance.GetResourceString("ConnectionView_DeviceFound", CultureManager.Instance.UICulture), DeviceTypeHelper.ToString(device.Type));
                    WriteToLog(msg);
                }
            }
            WriteToLog("Поиск устройств завершён.");
            ParamAvailable = true;
            IsWaiting = false;
        }

        /// <summary>
        /// Asks the host for the IDs in one block of addresses, then queries each responding module
        /// through the host. Each one is queued for the list with the over-host flag set. A
        /// ModbusException from the ID or configuration queries is logged and rethrown, which ends
        /// this block and the remaining calls in RescanNet.
        /// </summary>
        private void GetIDs(byte startAddress, byte count)
        {
            byte ver;
            foreach (var pair in connection.ModbusMaster.GetIDs(startAddress, count))
            {
                try
                {
                    connection.ModbusMaster.ModuleGetId(ModbusServiceCodes.HostAddress, pair.Key, out ver);
                    ushort devType = 0;
                    // Version 120 gets its module configuration byte as the low half of the type,
                    // as in the direct serial scan.
                    if (ver == 120)
                    {
                        byte cfg = connection.ModbusMaster.ModuleGetModuleConfig(ModbusServiceCodes.HostAddress, pair.Key)[0];
                        devType = (ushort)(ver << 8 | cfg);
                    }
                    else
                    {
                        if (ver == 60)
                        {
                            // Version 60 modules are first set to configuration address 253 and
                            // then read back; the first byte filters them by the value GetIDs
                            // returned. For 33, bit 2 must be set: 0x05 passes and 0x01 is
                            // skipped. For 26, the top five bits must be clear: 0x07 passes and
                            // 0x08 is skipped. Other values pass unfiltered.
                            connection.ModbusMaster.RelaySetConfigurationAddress(ModbusServiceCodes.HostAddress, pair.Key, 253);
                            byte[] cfg = connection.ModbusMaster.RelayGetConfigurationAddress(ModbusServiceCodes.HostAddress, pair.Key);
                            if (pair.Value == 33)
                            {
                                if ((cfg[0] & 0x04) != 4)
                                {
                                    continue;
                                }
                            }
                            else if (pair.Value == 26)
                            {
                                if ((cfg[0] & 0xf8) != 0)
                                {
                                    continue;
                                }
                            }
                        }
                        devType = (ushort)(ver << 8 | 0);
                    }

                    //Получение индекса
                    try
                    {
                        // The parameter's value is discarded. A failure is only added to Log and
                        // does not stop the module from being listed.
                        connection.ModbusMaster.ModuleGetDeviceIntParam(ModbusServiceCodes.HostAddress, pair.Key, 164);
                    }
                    catch (ModbusException ex)
                    {
                        Log.Add(ex.ToString());
                    }

                    // pair and devType belong to this iteration, so each queued add keeps its own
                    // values.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                    {
                        AddToAccessibleDeviceList(devType, pair.Key, true);
                    }));
                }
                catch (ModbusException ex)
                {
                    logger.Info(ex);
                    throw;
                }
            }
        }

        public bool ConnectToAccessibleDeviceCmd()
        {
            return ConnectToAccessibleDevice();
        }

        /// <summary>
        /// Releases any existing masters, opens a fresh transport for the chosen type and records
        /// the selected device on connection. Returns false without a selection, when the port or
        /// socket cannot be opened, or for the Serial type, which has no branch here.
        /// </summary>
        public bool ConnectToAccessibleDevice()
        {
            if (SelectedAccessibleDevice == null)
            {
                return false;
            }

            if (connection.ZBusMaster != null)
            {
                connection.ZBusMaster.Dispose();
                connection.ZBusMaster = null;
            }

            if (connection.ModbusMaster != null)
            {
                connection.ModbusMaster.Dispose();
            }
            

            if (Type == ConnectionType.ZBus)
            {
                try
                {
                    connection.ZBusMaster = new ZBusMaster(SelectedSerialPortName, BaudrateCode.ToBaudrate());
                }
                catch (ZBusException)
                {
                    return false;
                }
                // The ZBus branch does not set OverHost, so connection keeps whatever value it
                // had.
                connection.ModbusAddress = SelectedAccessibleDevice.Address;
                connection.DeviceType = SelectedAccessibleDevice.Type;
                return true;
            }
            else if (Type == ConnectionType.ModbusRTU)
            {
                ModbusTransportSerial mbTransportModbus = null;
                try
                {
                    mbTransportModbus = new ModbusTransportSerial(SelectedSerialPortName, BaudrateCode.ToBaudrate());
                }
                catch (Exception)
                {
                    return false;
                }
                mbTransportModbus.ReadTimeout = Timeout;
                connection.ModbusMaster = ModbusMasterRtu.Create(mbTransportModbus);
                connection.ModbusAddress = SelectedAccessibleDevice.Address;
                connection.DeviceType = SelectedAccessibleDevice.Type;
                connection.OverHost = SelectedAccessibleDevice.OverHost;
                return true;
            }
            else if (Type == ConnectionType.ModbusASCII)
            {
                ModbusTransportSerial mbTransportModbus = null;
                try
                {
                    mbTransportModbus = new ModbusTransportSerial(SelectedSerialPortName, BaudrateCode.ToBaudrate());
                }
                catch (Exception)
                {
                    return false;
                }
                mbTransportModbus.ReadTimeout = Timeout;
                connection.ModbusMaster = ModbusMasterRtu.Create(mbTransportModbus);
                connection.ModbusAddress = SelectedAccessibleDevice.Address;
                connection.DeviceType = SelectedAccessibleDevice.Type;
                connection.OverHost = SelectedAccessibleDevice.OverHost;
                return true;
            }
            else if (Type == ConnectionType.Ethernet)
            {
                ModbusTransportUdp mbUdpTransport = new ModbusTransportUdp();
                mbUdpTransport.ReadTimeout = Timeout;
                // As in the search, a result other than 1 counts as an open socket; on 1 the
                // transport is disposed and the connect fails.
                if (mbUdpTransport.OpenSocket(IPAddress, UdpPort) != 1)
                {
                    connection.ModbusMaster = ModbusMasterRtu.Create(mbUdpTransport);
                    connection.ModbusAddress = SelectedAccessibleDevice.Address;
                    connection.IPAddress = IPAddress;
                    connection.DeviceType = SelectedAccessibleDevice.Type;
                    connection.OverHost = SelectedAccessibleDevice.OverHost;
                    return true;
                }
                else
                {
                    mbUdpTransport.Dispose();
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Toggles the live clock check. The first call connects and, on success, starts a 500 ms
        /// timer at Render priority; the next call stops it.
        /// </summary>
        public void CheckConnectionCmd()
        {
            if (!checkState)
            {
                checkState = true;
                if (ConnectToAccessibleDevice())
                {
                    dispatcherTimer = new DispatcherTimer(DispatcherPriority.Render);
                    dispatcherTimer.Tick += DispatcherTimer_Tick;
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                    dispatcherTimer.Start();

                    ShowTime = true;
                    CheckButtonTitle = "Остановить";
                }
            }
            else
            {
                StopCheckConnection();
            }
        }

        /// <summary>
        /// Without ReScan the three ID blocks are read straight away. With it, a detection run is
        /// first started on the host and polled until it is done or stalls.
        /// </summary>
        private void RescanNet()
        {
            if (!ReScan)
            {
                // Blocks of 80 starting at 0x00, 0x50 and 0xA0 cover addresses 0 to 239 (0xEF),
                // the same limit as the multi-slave serial scan.
                GetIDs(0x00, 80);
                GetIDs(0x50, 80);
                GetIDs(0xA0, 80);
                return;
            }

            PollProgress = 0;
            byte lastProgress = 0;
            // Progress that stays unchanged for 3000 ms ends the wait. lastProgressTime is reset,
            // and lastProgress takes the new value, each time PollProgress moves.
            DateTime lastProgressTime = DateTime.Now;
            try
            {
                // If the detection run cannot be started, the method ends without reading any IDs.
                connection.ModbusMaster.DetectExStart();
            }
            catch (ModbusException)
            {
                return;
            }
            while (PollProgress < 100)
            {
                // Example: progress 40 at 1.0 s and still 40 at 4.0 s is a stall of over 3000 ms,
                // so the loop breaks; the IDs are still read afterwards.
                if ((DateTime.Now - lastProgressTime).TotalMilliseconds >= 3000)
                {
                    break;
                }
                try
                {
                    PollProgress = connection.ModbusMaster.DetectExPoll();
                }
                catch (ModbusException)
                {
                    // A failed poll retries at once, without the 250 ms pause and without moving
                    // lastProgressTime, so a host whose polls keep failing is given up on after 3
                    // s.
                    continue;
                }
                WaitingMessage = string.Format("Поиск устройств: {0}%", PollProgress);
                if (PollProgress != lastProgress)
                {
                    lastProgress = PollProgress;
                    lastProgressTime = DateTime.Now;
                }
                Thread.Sleep(250);
            }
            GetIDs(0x00, 80);
            GetIDs(0x50, 80);
            GetIDs(0xA0, 80);
        }

        /// <summary>
        /// Runs on the UI thread every 500 ms while the check is active.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (operType == 1)
            {
                PollProgress = connection.ModbusMaster.DetectExPoll();
            }
            else
            {
                // CheckConnection returns null on any error. BitConverter then throws on the null
                // array and the catch marks the device offline, as it does for fields that form no
                // valid date.
                byte[] timeData = CheckConnection();
                try
                {
                    // Fields are 16-bit words read at byte offsets 0, 2, 6, 8, 10 and 12 in the
                    // machine's byte order; the word at offset 4 is not read.
                    ushort Year = BitConverter.ToUInt16(timeData, 0);
                    ushort Month = BitConverter.ToUInt16(timeData, 2);
                    ushort Day = BitConverter.ToUInt16(timeData, 6);
                    ushort Hour = BitConverter.ToUInt16(timeData, 8);
                    ushort Minute = BitConverter.ToUInt16(timeData, 10);
                    ushort Second = BitConverter.ToUInt16(timeData, 12);
                    Time = new DateTime(Year, Month, Day, Hour, Minute, Second);
                    OnlineStatus = 1;
                }
                catch
                {
                    OnlineStatus = 0;
                }
            }
        }

        /// <summary>
        /// Reads the raw time block from the selected device. Any exception, including a missing
        /// selection or master, yields null.
        /// </summary>
        public byte[] CheckConnection()
        {
            try
            {
                return connection.ModbusMaster.GetTime(SelectedAccessibleDevice.Address);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Resets the clock display and the button title, then disposes the masters. Each
        /// switch of Type and each search start goes through here.
        /// </summary>
        private void StopCheckConnection()
        {
            checkState = false;
            // The timer is stopped before Disconnect, so no further tick reads from a disposed
            // master. It is not nulled; a later start creates a new one.
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
            }
            ShowTime = false;
            Time = DateTime.MinValue;
            CheckButtonTitle = "Проверка связи";
            OnlineStatus = 0;
            Disconnect();
        }



        /// <summary>
        /// Errors during dispose are swallowed so that stopping or closing never throws. The
        /// Modbus master reference is kept; the ZBus master is released and set to null, which
        /// closes its serial port.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if ((connection != null)&&(connection.ModbusMaster != null))
                {
                    connection.ModbusMaster.Dispose();
                }
                if ((connection != null)&&(connection.ZBusMaster != null))
                {
                    connection.ZBusMaster.Dispose();
                    connection.ZBusMaster = null;
                }
            }
            catch
            {
            }
        }

        public void CancelCmd()
        {
            // Stops the clock check and releases the masters; a running search is cancelled only
            // through CancelSearch.
            StopCheckConnection();
        }

        /// <summary>
        /// Closing is never refused. A running RTU scan is only signalled and stops at its next
        /// address check.
        /// </summary>
        public override Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
        {
            if (cts != null)
            {
                cts.Cancel();
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Has an effect only while the Modbus RTU scan runs; the other searches do not read a
        /// token.
        /// </summary>
        public void CancelSearch()
        {
            if (cts != null)
            {
                cts.Cancel();
            }
        }

        /// <summary>
        /// Writes to both the on-screen Log and the NLog logger. Background scan code calls it only
        /// through the dispatcher.
        /// </summary>
        private void WriteToLog(string msg)
        {
            Log.Add(msg);
            logger.Info(msg);
        }
    }
}
