/*
 * Presents one CPU2 controller to the configurator and moves its settings between the UI, binary
 * configuration files and the live device. The settings are its serial and Ethernet ports, com
 * tasks, SNTP servers, redundancy and diagnostic values. A configuration comes from a folder
 * through LoadConfig, or from the device, where Connect reads versions and application data over
 * Modbus, downloads config.dat and cpdevconf.dat by TFTP into a temporary folder and then calls
 * LoadConfig. ConfigureDeviceFromBytes turns config.dat into com tasks, port settings and the
 * cpu2Config field, and Serialize and GetCPDevicesCfg build the bytes back. Serialize reuses the
 * cpu2Config fields it does not edit, so loaded values carry into the next write. ReadData polls
 * the clock, slave module states and data points, and sends pending force changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows;
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Common.Res;
using Dalmemex.Common.Wpf;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Core;
using Dalmemex.Configurator.Devices.CPU2.ComTask.ViewModels;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.Common.CP;
using Dalmemex.Configurator.Devices.Common.ComTask;
using Dalmemex.Configurator.Devices.Common.PlcApplication;
using Dalmemex.Configurator.Workspace.ViewModels;
using Dalmemex.Modbus;
using Dalmemex.Modbus.Device;
using Dalmemex.Modbus.Extensions.IXL;
using Dalmemex.Modbus.Helpers;


namespace Dalmemex.Configurator.Devices.CPU2.ViewModels
{
	internal class CPU2ViewModel : DeviceBaseViewModel,
		IProjectableDevice,
		IHandle<OnAddComTaskMessage>,
		IAddComTaskAvailable
	{

#region Константные поля

		/// <summary>
		/// Name of the main configuration file, used both as the local file name in a configuration
		/// folder and as the remote file name for TFTP download and upload; being a mutable static
		/// field, a change applies to every instance.
		/// </summary>
		public static string GlobalConfigFileName = "config.dat";
		/// <summary>
		/// File holding the CP slave device descriptions, built by GetCPDevicesCfg and parsed by
		/// SetCPDevicesCfg; LoadConfig treats it as optional.
		/// </summary>
		public const string CPDevConfigFileName = "cpdevconf.dat";

		/// <summary>
		/// Explorer folder created in InitializePorts and added as the first child item of this
		/// device.
		/// </summary>
		ExplorerFolderViewModel folderConfig;

		/// <summary>
		/// Global configuration last decoded by ConfigureDeviceFromBytes, or the defaults set in
		/// the constructor; Serialize fills its missing arrays and copies its DNS, ping, watchdog,
		/// time-sync and reserved fields into the output unchanged.
		/// </summary>
		private CPU2_GlobalConfig cpu2Config;

		// Значения, отображаемые в окне "Диагностика".
		private string fwVersionCPU;

		public string FwVersionCPU
		{
			get { return fwVersionCPU; }
			private set
			{
				this.Set(ref fwVersionCPU, value);
			}
		}

		private string fwVersionCCPU;

		public string FwVersionCCPU
		{
			get { return fwVersionCCPU; }
			private set
			{
				this.Set(ref fwVersionCCPU, value);
			}
		}

		/// <summary>
		/// Key of the view shown in the content area, always taken from optionViewsDict by the
		/// Load*Views methods or SetSelectedOption.
		/// </summary>
		public string SelectedOption
		{
			get { return selectedOption; }
			set
			{
				this.Set(ref selectedOption, value);
			}
		}

		#region Время

		// значение свойства
		private DateTime timePLC;

		/// <summary>
		/// Filled by ReadData from the clock words the device returns.
		/// </summary>
		public DateTime TimePLC
		{
			get { return timePLC; }
			set { this.Set(ref timePLC, value); }
		}

		#endregion

		#region SNTP

		// Значения для вкладки
		private IPAddress sntp1Addr = new IPAddress(0);



		/// <summary>
		/// Setting the address object also notifies the string form, so a text box bound to
		/// Sntp1AddrStr shows the new value.
		/// </summary>
		public IPAddress Sntp1Addr
		{
			get { return sntp1Addr; }
			set
			{
				if (this.Set(ref sntp1Addr, value))
				{
					this.NotifyOfPropertyChange(() => Sntp1AddrStr);
				}
			}
		}


		/// <summary>
		/// Text form for binding; a string that does not parse, such as "abc", leaves the stored
		/// address as it was, and the notification makes the box show the last valid address again.
		/// </summary>
		public string Sntp1AddrStr
		{
			get { return sntp1Addr.ToString(); }
			set
			{
				IPAddress address;
				if (IPAddress.TryParse(value, out address))
				{
					// устанавливаем, но не выбрасываем исключение
					sntp1Addr = address;
				}
				// в любом случае (если до этого был записан неверный
				// адрес) обновляем отображение
				NotifyOfPropertyChange(() => Sntp1AddrStr);
			}
		}

		/// <summary>
		/// Порт SNTP 1п.
		/// </summary>
		private uint sntp1Port;

		public uint Sntp1Port
		{
			get { return sntp1Port; }
			set { this.Set(ref sntp1Port, value); }
		}

		/// <summary>
		/// Таймаут 1п SNTP (сек)
		/// </summary>
		private uint sntp1Timeout;

		/// <summary>
		/// Kept in milliseconds but shown in seconds: setting 5 stores 5000 and reading returns 5,
		/// while a stored 1500 reads back as 1 through integer division.
		/// </summary>
		public uint Sntp1Timeout
		{
			get { return sntp1Timeout / 1000; }
			set { this.Set(ref sntp1Timeout, value * 1000); }
		}

		/// <summary>
		/// Период синхронизации 1п (сек)
		/// </summary>
		private uint sntp1SyncPeriod;

		/// <summary>
		/// Same seconds-to-milliseconds scaling as Sntp1Timeout: setting 60 stores 60000 and
		/// reading it back gives 60.
		/// </summary>
		public uint Sntp1SyncPeriod
		{
			get { return sntp1SyncPeriod / 1000; }
			set { this.Set(ref sntp1SyncPeriod, value * 1000); }
		}

		// Значения для второго сервера SNTP

		private IPAddress sntp2Addr = new IPAddress(0);



		/// <summary>
		/// Second SNTP server; it behaves like Sntp1Addr and refreshes its own string form when it
		/// changes.
		/// </summary>
		public IPAddress Sntp2Addr
		{
			get { return sntp2Addr; }
			set
			{
				if (this.Set(ref sntp2Addr, value))
				{
					this.NotifyOfPropertyChange(() => Sntp2AddrStr);
				}
			}
		}


		/// <summary>
		/// As with Sntp1AddrStr, invalid text is ignored and the notification redisplays the stored
		/// address.
		/// </summary>
		public string Sntp2AddrStr
		{
			get { return sntp2Addr.ToString(); }
			set
			{
				IPAddress address;
				if (IPAddress.TryParse(value, out address))
				{
					// устанавливаем, но не выбрасываем исключение
					sntp2Addr = address;
				}
				// в любом случае (если до этого был записан неверный
				// адрес) обновляем отображение
				NotifyOfPropertyChange(() => Sntp2AddrStr);
			}
		}

		/// <summary>
		/// Порт SNTP 2п.
		/// </summary>
		private uint sntp2Port;

		public uint Sntp2Port
		{
			get { return sntp2Port; }
			set { this.Set(ref sntp2Port, value); }
		}

		/// <summary>
		/// Таймаут 2п SNTP (сек)
		/// </summary>
		private uint sntp2Timeout;

		/// <summary>
		/// Stored in milliseconds, read in seconds, exactly as Sntp1Timeout.
		/// </summary>
		public uint Sntp2Timeout
		{
			get { return sntp2Timeout / 1000; }
			set { this.Set(ref sntp2Timeout, value * 1000); }
		}

		/// <summary>
		/// Период синхронизации 2п (сек)
		/// </summary>
		private uint sntp2SyncPeriod;

		/// <summary>
		/// Stored in milliseconds, read in seconds, exactly as Sntp1SyncPeriod.
		/// </summary>
		public uint Sntp2SyncPeriod
		{
			get { return sntp2SyncPeriod / 1000; }
			set { this.Set(ref sntp2SyncPeriod, value * 1000); }
		}

		#endregion


		#region Резервирование

		/// <summary>
		/// Builds a new two-item list on every read; these are the choices offered for
		/// RedundancyType.
		/// </summary>
		public List<RedundancyTypes> RedundancyTypeCollection
		{
			get
			{
				var collection = new List<RedundancyTypes>();
				collection.Add(RedundancyTypes.iPSwitchP2P);
				collection.Add(RedundancyTypes.iPSwitchNotP2P);
				return collection;
			}
		}

		private RedundancyTypes redundancyType;

		/// <summary>
		/// Serialize writes iPSwitchP2P as RedundantMODBUSTCP and the other choice as
		/// RedundantMODBUSTCP_SCADA into IPTasks[1], and ConfigureDeviceFromBytes maps those values
		/// back.
		/// </summary>
		public RedundancyTypes RedundancyType
		{
			get { return redundancyType; }
			set
			{
				if (this.Set(ref redundancyType, value))
				{
					NotifyOfPropertyChange(() => RedundancyType);
				}
			}
		}

		private IPAddress redundIPAddress = new IPAddress(0);

		public IPAddress RedundIPAddress
		{
			get { return redundIPAddress; }
			set
			{
				if (this.Set(ref redundIPAddress, value))
				{
					NotifyOfPropertyChange(() => RedundIPAddressStr);
				}
			}
		}

		/// <summary>
		/// Unlike the SNTP strings, text that does not parse makes the setter throw
		/// ArgumentException and the stored address is kept; a valid string goes through
		/// RedundIPAddress, which notifies this property as well.
		/// </summary>
		public string RedundIPAddressStr
		{
			get { return RedundIPAddress.ToString(); }
			set
			{
				IPAddress address;
				if (IPAddress.TryParse(value, out address))
				{
					RedundIPAddress = address;
				}
				else
				{
					throw new ArgumentException("Некорректный адрес");
				}
				NotifyOfPropertyChange(() => RedundIPAddressStr);
			}
		}


		private bool useRedund;

		/// <summary>
		/// Decides whether Serialize writes a redundant TCP task with RedundIPAddress, or plain
		/// MODBUS_TCP with an all-zero redundancy address.
		/// </summary>
		public bool UseRedund
		{
			get { return useRedund; }
			set { this.Set(ref useRedund, value); }
		}
#endregion


#region Диагностика
		/// <summary>
		/// Diagnostic text filled by Connect from the device's application info; it stays empty
		/// until a connect gets that far.
		/// </summary>
		private string appName = string.Empty;

		public string AppName
		{
			get { return appName; }
			set { this.Set(ref appName, value); }
		}

		private string appState = string.Empty;

		public string AppState
		{
			get { return appState; }
			set { this.Set(ref appState, value); }
		}

		private string appSize = string.Empty;

		public string AppSize
		{
			get { return appSize; }
			set { this.Set(ref appSize, value); }
		}

		/// <summary>
		/// The four counts are shown as decimal text copied from the AppID reply in Connect.
		/// </summary>
		private string countBoo = string.Empty;

		public string CountBoo
		{
			get { return countBoo; }
			set { this.Set(ref countBoo, value); }
		}

		private string countAna = string.Empty;

		public string CountAna
		{
			get { return countAna; }
			set { this.Set(ref countAna, value); }
		}

		private string countTmr = string.Empty;

		public string CountTmr
		{
			get { return countTmr; }
			set { this.Set(ref countTmr, value); }
		}

		private string countMsg = string.Empty;

		public string CountMsg
		{
			get { return countMsg; }
			set { this.Set(ref countMsg, value); }
		}
#endregion

#endregion

#region Свойства

		/// <summary>
		/// Список параметров CPU2
		/// </summary>
		public ObservableCollection<DataPointCPU2> DataPointList { get; set; } = new ObservableCollection<DataPointCPU2>();

		/// <summary>
		/// Com tasks in the order they were added; AddComTask renumbers their Id in this order,
		/// Serialize maps them to port slots, and the explorer removal handler takes them out and
		/// frees their ports.
		/// </summary>
		public ObservableCollection<IComTask> ComTaskCollection { get; } = new ObservableCollection<IComTask>();

		/// <summary>
		/// Ten serial ports built in InitializePorts; a port's index here is also its slot in the
		/// config Tasks array, so slot 0 is COM1, 1 is USB, 2 to 5 are the CPU ports COM3 to COM6
		/// and 6 to 9 the CCPU ports PORT1 to PORT4.
		/// </summary>
		List<ComPortBaseViewModel> serialPortCollection { get; } = new List<ComPortBaseViewModel>();

		/// <summary>
		/// Two Ethernet ports whose indexes 0 and 1 match IPConfig[0] and IPConfig[1] in the global
		/// configuration.
		/// </summary>
		public List<EthernetPortViewModel> EthPortCollection { get; private set; } = new List<EthernetPortViewModel>();

		public ObservableCollection<ComPortBaseViewModel> AvailablePortList { get; private set; } = new ObservableCollection<ComPortBaseViewModel>();
#endregion


#region Переменные
		
		/// <summary>
		/// Maps view ids from three separate enums to view keys in one int key space, so values
		/// from different enums must not coincide or the initializer throws on the duplicate key.
		/// </summary>
		protected Dictionary<int, string> optionViewsDict { get; } = new Dictionary<int, string>()
		{
			{ (int)ConfigViewsId.General, "Config.General"},
			{ (int)ConfigViewsId.Ethernet, "Config.Ethernet"},
			{ (int)ConfigViewsId.Redundancy, "Config.Redundancy"},
			{ (int)ConfigViewsId.DateTime, "Config.DateTime"},
			{ (int)ConfigViewsId.PlcProgMgmt, "Config.PlcProgMgmt"},
			{ (int)ConfigViewsId.Diagnostics, "Config.Diagnostics"},
			{ (int)ConfigViewsId.FactoryReset, "Config.FactoryReset"},
			{ (int)ConfigViewsId.FirmwareUpdate, "Config.FirmwareUpdate"},
			{ (int)DesignViewsId.General, "Design.General"},
			{ (int)DesignViewsId.Ethernet, "Design.Ethernet"},
			{ (int)DesignViewsId.Redundancy, "Design.Redundancy"},
			{ (int)DesignViewsId.DateTime, "Design.DateTime"},
			{ (int)DebugViewsId.Ethernet, "Debugging.Ethernet"},
			{ (int)DebugViewsId.Redundancy, "Debugging.Redundancy"},
			{ (int)DebugViewsId.PlcProgMgmt, "Debugging.PlcProgMgmt"},
			{ (int)DebugViewsId.Diagnostics, "Debugging.Diagnostics"}
		};

		private string selectedOption = string.Empty;

		/// <summary>
		/// Option tree for the current mode, cleared and rebuilt by whichever Load*Views method the
		/// mode selects.
		/// </summary>
		public ObservableCollection<OptionExplorerItem> OptionExplorerItems { get; } = new ObservableCollection<OptionExplorerItem>();

		private PlcApplicationViewModel plcApplication;

		/// <summary>
		/// The PLC application (ISaGRAF tags) the "ТПП" option shows; made when its view first asks for it.
		/// </summary>
		public PlcApplicationViewModel PlcApplication => plcApplication ?? (plcApplication = new PlcApplicationViewModel());

#endregion

		/// <summary>
		/// Subscribes to explorer removals, sets the device type and display name, adds the context
		/// menu command and builds the ports and explorer folder before the IP task defaults are
		/// set.
		/// </summary>
		public CPU2ViewModel() : base()
		{
			shell.ExplorerItemRemovedEvent += Shell_ExplorerItemRemovedEvent;

			type = DeviceType.CPU2;
			Name = "БЦП2";

			InitializeCPU2();

			InitializePorts();

			//IPTasks[1] - доп. по умолчанию MODBUS TCP
			cpu2Config.IPTasks = new uint[2];
			// Both IP task slots start with the same value; Serialize rewrites both from UseRedund
			// and RedundancyType before any write.
			cpu2Config.IPTasks[0] = 2;
			cpu2Config.IPTasks[1] = 2;
		}

		/// <summary>
		/// On explicit disposal every com task is disposed and the collection emptied before the
		/// base class cleans up.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (var item in ComTaskCollection)
				{
					item.Dispose();
				}
				ComTaskCollection.Clear();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Handles removal of an explorer child. For a com task it sets InUse to false on its
		/// serial port A and, for a redundant task, on port B, so those ports can be chosen again,
		/// then removes it from ComTaskCollection; the item leaves ChildItems in every case.
		/// ConfigureDeviceFromBytes also calls this directly to clear the old tasks.
		/// </summary>
		void Shell_ExplorerItemRemovedEvent(object sender, ExplorerItemRemovedEventArgs e)
		{
			var comTask = e.Item as ComTaskBaseViewModel;
			if (comTask != null)
			{
				var redundantComTask = comTask as IComPortRedundantable;

				if (redundantComTask != null)
				{
					var portB = redundantComTask.ComPortB as SerialPortViewModel;
					if (portB != null)
					{
						portB.InUse = false;
					}
				}

				var portA = comTask.ComPortA as SerialPortViewModel;
				if (portA != null)
				{
					portA.InUse = false;
				}

				ComTaskCollection.Remove(comTask);
			}

			ChildItems.Remove(e.Item);
		}

		#region IProjectableDevice Members

		/// <summary>
		/// The base handler runs first; Design, Debug and OnlineAccess then each rebuild the option
		/// tree, and any other mode leaves the tree as it was.
		/// </summary>
		protected override void ConfiguratorModeChangedHandler(ConfiguratorMode mode)
		{
			base.ConfiguratorModeChangedHandler(mode);

			if (mode == ConfiguratorMode.Design)
			{
				LoadDesignViews();
			}
			else if (mode == ConfiguratorMode.Debug)
			{
				LoadDebugViews();
			}
			else if (mode == ConfiguratorMode.OnlineAccess)
			{
				LoadConfigViews();
			}
		}

		/// <summary>
		/// Option list for online access to a device, the only mode with the program, diagnostics
		/// and function items together.
		/// </summary>
		protected void LoadConfigViews()
		{
			OptionExplorerItems.Clear();

			OptionExplorerItems.Add(new OptionExplorerItem("Общие", (int)ConfigViewsId.General));
			OptionExplorerItems.Add(new OptionExplorerItem("Ethernet", (int)ConfigViewsId.Ethernet));
			OptionExplorerItems.Add(new OptionExplorerItem("Резервирование", (int)ConfigViewsId.Redundancy));
			OptionExplorerItems.Add(new OptionExplorerItem("Настройка времени", (int)ConfigViewsId.DateTime));
			OptionExplorerItems.Add(new OptionExplorerItem("ТПП", (int)ConfigViewsId.PlcProgMgmt));
			OptionExplorerItems.Add(new OptionExplorerItem("Диагностика", (int)ConfigViewsId.Diagnostics));
			// The parent "Функции" item carries the FactoryReset id, so selecting the parent
			// itself shows the factory reset view.
			var functionsOptionExplorerItem = new OptionExplorerItem("Функции", (int)ConfigViewsId.FactoryReset);
			functionsOptionExplorerItem.AddChild(new OptionExplorerItem("Сброс до зав.", (int)ConfigViewsId.FactoryReset));
			functionsOptionExplorerItem.AddChild(new OptionExplorerItem("Обновление ПО", (int)ConfigViewsId.FirmwareUpdate));
			OptionExplorerItems.Add(functionsOptionExplorerItem);

			// The first item and its view are selected after the list is rebuilt, which needs the
			// list to hold at least one item.
			SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
			OptionExplorerItems[0].IsSelected = true;

			ContextPanelView = "ContextPanelViews.Config";
			ModeView = modeViewsDict[(int)ShellViewMode.Config];
		}

		/// <summary>
		/// Design mode offers only the four settings pages that can be edited without a device.
		/// </summary>
		protected void LoadDesignViews()
		{
			OptionExplorerItems.Clear();

			OptionExplorerItems.Add(new OptionExplorerItem("Общие", (int)DesignViewsId.General));
			OptionExplorerItems.Add(new OptionExplorerItem("Ethernet", (int)DesignViewsId.Ethernet));
			OptionExplorerItems.Add(new OptionExplorerItem("Резервирование", (int)DesignViewsId.Redundancy));
			OptionExplorerItems.Add(new OptionExplorerItem("Настройка времени", (int)DesignViewsId.DateTime));

			SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
			OptionExplorerItems[0].IsSelected = true;

			ContextPanelView = "ContextPanelViews.Design";
			ModeView = modeViewsDict[(int)ShellViewMode.Design];
		}

		/// <summary>
		/// Debug mode leaves out the general and time pages and adds program and diagnostics pages.
		/// </summary>
		protected void LoadDebugViews()
		{
			OptionExplorerItems.Clear();

			OptionExplorerItems.Add(new OptionExplorerItem("Ethernet", (int)DebugViewsId.Ethernet));
			OptionExplorerItems.Add(new OptionExplorerItem("Резервирование", (int)DebugViewsId.Redundancy));
			OptionExplorerItems.Add(new OptionExplorerItem("ТПП", (int)DebugViewsId.PlcProgMgmt));
			OptionExplorerItems.Add(new OptionExplorerItem("Диагностика", (int)DebugViewsId.Diagnostics));

			SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
			OptionExplorerItems[0].IsSelected = true;

			ContextPanelView = "ContextPanelViews.Debug";
			ModeView = modeViewsDict[(int)ShellViewMode.Debug];
		}

		/// <summary>
		/// Called from the view with the clicked tree item; an id that optionViewsDict does not
		/// contain falls back to id 0, and the lookup throws KeyNotFoundException if 0 is not a key
		/// either.
		/// </summary>
		public void SetSelectedOption(object obj)
		{
			var optionExplorerItem = obj as OptionExplorerItem;
			if (optionExplorerItem != null)
			{
				int viewId = 0;
				if (optionViewsDict.ContainsKey(optionExplorerItem.ViewId))
				{
					viewId = optionExplorerItem.ViewId;
				}

				SelectedOption = optionViewsDict[viewId];
			}
		}
#endregion

#region Инициализация
		/// <summary>
		/// Adds the "add com task" entry to the device context menu, bound to AddComTaskCmd.
		/// </summary>
		private void InitializeCPU2()
		{
			var comTaskViewModelContextMenuItem = new Contracts.ContextMenuViewModel("Добавить ком. задачу...", AddComTaskCmd);

			ConMenuCmdList.Add(comTaskViewModelContextMenuItem);
		}

		/// <summary>
		/// The order of the serial ports matters: Serialize and ConfigureDeviceFromBytes use each
		/// port's list index as its task slot, and AddComTask offers only indexes 2 and above.
		/// </summary>
		private void InitializePorts()
		{
			ComPortBaseViewModel port = new SerialPortViewModel(0, "COM1");
			serialPortCollection.Add(port);

			port = new SerialPortViewModel(1, "USB");
			serialPortCollection.Add(port);

			var port3 = new CPUComPortViewModel(2, "COM3");
			serialPortCollection.Add(port3);

			var port4 = new CPUComPortViewModel(3, "COM4");
			serialPortCollection.Add(port4);

			var port5 = new CPUComPortViewModel(4, "COM5");
			serialPortCollection.Add(port5);

			var port6 = new CPUComPortViewModel(5, "COM6");
			serialPortCollection.Add(port6);

			var portCcpu1 = new CCPUComPortViewModel(0, "PORT1");
			serialPortCollection.Add(portCcpu1);

			var portCcpu2 = new CCPUComPortViewModel(1, "PORT2");
			serialPortCollection.Add(portCcpu2);

			var portCcpu3 = new CCPUComPortViewModel(2, "PORT3");
			serialPortCollection.Add(portCcpu3);

			var portCcpu4 = new CCPUComPortViewModel(3, "PORT4");
			serialPortCollection.Add(portCcpu4);

			// Port A gets a default address and mask here; port B keeps whatever
			// EthernetPortViewModel gives it by default.
			var ethPortA = new EthernetPortViewModel(10, "Eth1 (Eth2)");
			ethPortA.IpAddress = IPAddress.Parse("192.168.0.111");
			ethPortA.IpMask = IPAddress.Parse("255.255.255.0");
			EthPortCollection.Add(ethPortA);

			var ethPortB = new EthernetPortViewModel(11, "R");
			EthPortCollection.Add(ethPortB);

			folderConfig = new ExplorerFolderViewModel("Конфигурация устройства", this, "Content", "ContextPanel");
			ChildItems.Add(folderConfig);
			IsExpanded = true;
		}
#endregion

#region LoadConfig

		/// <summary>
		/// Reads config.dat from the folder and applies it, which replaces every com task.
		/// cpdevconf.dat is optional and is applied only when a CP master task came from
		/// config.dat, because SetCPDevicesCfg attaches each slave to the CP master task on its
		/// port and throws when none exists.
		/// </summary>
		public override void LoadConfig(string cfgPath)
		{
			if (cfgPath == null)
				throw new ArgumentNullException();

			if (!Directory.Exists(cfgPath))
			{
				throw new System.IO.IOException(string.Format(ResManager.Instance.GetResourceString("WorkspaceView_PathNotFound", CultureManager.Instance.UICulture), cfgPath));
			}

			byte[] deviceConfig;
			// The whole file is read into memory; File.Open throws if config.dat is missing.
			using (var reader = new BinaryReader(File.Open(cfgPath + @"\" + GlobalConfigFileName, FileMode.Open, FileAccess.Read)))
			{
				deviceConfig = reader.ReadBytes((int)reader.BaseStream.Length);
			}

			ConfigureDeviceFromBytes(deviceConfig);

			if (File.Exists(cfgPath + @"\" + CPDevConfigFileName))
			{
				using (var reader = new BinaryReader(File.Open(cfgPath + @"\" + CPDevConfigFileName, FileMode.Open, FileAccess.Read)))
				{
					deviceConfig = reader.ReadBytes((int)reader.BaseStream.Length);
				}

				var comTask = ComTaskCollection.FirstOrDefault(x => x is CPU2ComTaskCPMasterViewModel);
				if (comTask != null)
				{
					SetCPDevicesCfg(deviceConfig);
				}
			}
		}

		/// <summary>
		/// Appends a slave's points and numbers them by position, so the first point gets Id 1;
		/// ReadData sends Id - 1 as a zero-based index, so each Id must stay equal to its position
		/// plus one.
		/// </summary>
		private void AddDataPoints(CPSlaveViewModel usoModule)
		{
			foreach (var item in usoModule.DataPointList.ToList())
			{
				item.Id = (uint)DataPointList.Count + 1;
				DataPointList.Add(item);
			}
		}

#endregion

#region Коннект и дисконнект
		/// <summary>
		/// Reads the device state in order: firmware versions, application info, then both
		/// configuration files by TFTP, after which DataPointList is rebuilt from the slaves of
		/// every CP master task. A Modbus error or a failed config.dat download gives false; other
		/// exceptions reach the caller.
		/// </summary>
		public override bool Connect(IConnection connection)
		{
			try
			{
				ModbusMaster master = connection.ModbusMaster;
				byte unitId = connection.ModbusAddress;
				string ipAddress = connection.IPAddress;

				// Считывание версий БЦП и БЦПС
				var versionReply = master.GetVer();
				// The GetVer reply carries two leading bytes before the text; the rest is decoded
				// and split on ';', giving the CPU version first and the CCPU version, with
				// leading spaces trimmed, second.
				var versionBytes = new byte[versionReply.Length-2];
				Buffer.BlockCopy(versionReply, 2, versionBytes, 0, versionBytes.Length);
				var versions = System.Text.Encoding.Default.GetString(versionBytes).Split(';');
				FwVersionCPU = versions[0];
				FwVersionCCPU = versions[1]?.TrimStart();

				// Считывание информации о конфигурации
				var appData = master.GetAppIdEx(unitId).FromBytes<AppID>();
				AppName = System.Text.Encoding.Default.GetString(appData.AppName);
				// State codes 0 to 3 become text; any other code leaves the previous AppState text
				// in place.
				if (appData.AppState == 0)
				{
					AppState = "None";
				}
				else if (appData.AppState == 0x01)
				{
					AppState = "Init";
				}
				else if (appData.AppState == 0x02)
				{
					AppState = "Run";
				}
				else if (appData.AppState == 0x03)
				{
					AppState = "Stop";
				}
				// Bytes shown as kilobytes with one decimal, formatted in the current culture:
				// 3584 bytes gives 3.5 кб.
				AppSize = string.Format("{0:F1} кб", ((float)(appData.AppSize) / 1024));
				CountBoo = string.Format("{0}", appData.CountBoo);
				CountAna = string.Format("{0}", appData.CountAna);
				CountTmr = string.Format("{0}", appData.CountTmr);
				CountMsg = string.Format("{0}", appData.CountMsg);

				// Считывание конфигурации контроллера
				var tempDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Temp\"
										+ Path.GetRandomFileName();

				// A random folder name under local application data keeps each read separate; the
				// files go into a Configuration subfolder.
				tempDir += @"\Configuration";
				Directory.CreateDirectory(tempDir);

				// config.dat is required and a nonzero TFTP result ends the connect with false;
				// the result for cpdevconf.dat is not checked, because LoadConfig only uses that
				// file when it exists.
				if (TftpClient.Download(IPAddress.Parse(ipAddress), @"c:\" + GlobalConfigFileName, tempDir + @"\" + GlobalConfigFileName) != 0)
					return false;

				TftpClient.Download(IPAddress.Parse(ipAddress), @"c:\" + CPDevConfigFileName, tempDir + @"\" + CPDevConfigFileName);

				// LoadConfig replaces the com tasks before the folder is deleted; DataPointList is
				// then cleared and refilled in task order and slave order, which fixes the point
				// Ids.
				LoadConfig(tempDir);
				Directory.Delete(tempDir, true);
				DataPointList.Clear();
				foreach (var comTask in ComTaskCollection)
				{
					if (comTask is CPU2ComTaskCPMasterViewModel)
					{
						foreach (CPSlaveViewModel slaveDevice in ((CPU2ComTaskCPMasterViewModel)comTask).SlaveDeviceCollection)
						{
							AddDataPoints(slaveDevice);
						}
					}
				}

				return true;
			}
			catch (ModbusException)
			{
				return false;
			}
		}

		public override void Disconnect()
		{
		}

		/// <summary>
		/// Reads the configuration the way Connect does (versions, application, config.dat and
		/// cpdevconf.dat by TFTP); the com tasks read before give way to those read now.
		/// </summary>
		public override bool ReadConfigFromDevice(IConnection connection)
		{
			return Connect(connection);
		}
#endregion

		/// <summary>
		/// Searches the slaves of every CP master task in collection order and returns the first
		/// with the given address, or null when no slave has it.
		/// </summary>
		public DeviceBaseViewModel GetUSOModuleByAddress(byte addr)
		{
			foreach (var comTask in ComTaskCollection)
			{
				var cpuComTask = comTask as CPU2ComTaskCPMasterViewModel;
				if (cpuComTask != null)
				{
					var module = cpuComTask.SlaveDeviceCollection.FirstOrDefault(x => x.Address == addr);

					if (module != null)
					{
						return module;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// One polling pass over the shell connection: read the device clock, mark every configured
		/// slave online or offline, send pending force changes, then read the values and force
		/// flags of all data points. Any exception marks the device offline and returns false.
		/// </summary>
		public override bool ReadData()
		{
			IConnection connection = shell.Connection;
			try
			{
				ModbusMaster master = connection.ModbusMaster;
				byte unitId = connection.ModbusAddress;

				var time = master.GetTime(unitId);
				// The time reply holds 16-bit words read in machine byte order: year at byte 0,
				// month at 2, day at 6, hour at 8, minute at 10 and second at 12, with bytes 4 and
				// 5 skipped; out-of-range values make the DateTime constructor throw, which ends
				// in the offline path.
				ushort year = BitConverter.ToUInt16(time, 0);
				ushort month = BitConverter.ToUInt16(time, 2);
				ushort day = BitConverter.ToUInt16(time, 6);
				ushort hour = BitConverter.ToUInt16(time, 8);
				ushort min = BitConverter.ToUInt16(time, 10);
				ushort sec = BitConverter.ToUInt16(time, 12);
				TimePLC = new DateTime(year, month, day, hour, min, sec);

				OnlineStatus = (int)Enums.OnlineStatusValue.Online;

				// Addresses 1 to 247 are tried, but only those that belong to a configured slave
				// are queried; a null reply or bit 0 set in the first state byte marks the slave
				// offline.
				for (int i = 1; i <= 247; i++)
				{
					DeviceBaseViewModel module = GetUSOModuleByAddress((byte)i);
					if (module != null)
					{
						byte[] moduleStates = master.GetModuleStates(unitId, (byte)i, 1);
						if (moduleStates == null)
						{
							module.OnlineStatus = (int)Enums.OnlineStatusValue.Offline;
						}
						else if ((moduleStates[0] & 0x01) == 0x01)
						{
							module.OnlineStatus = (int)Enums.OnlineStatusValue.Offline;
						}
						else
						{
							module.OnlineStatus = (int)Enums.OnlineStatusValue.Online;
						}
					}
				}

				// Считывание точек привязанных к устройствам модулей ВВ
				int indexBegin = 0;
				// Force requests are packed into one buffer that starts with command byte 1 and a
				// count byte. Each entry is a 32-bit zero-based point index, with bit 31 set and
				// the value after it when forcing, or without bit 31 and without a value when
				// releasing; for example forcing the point with Id 5 writes 4 | 0x80000000 and
				// then its value.
				int countPoints = 0, lenTotal = 0;
				byte[] buf;
				var ms = new MemoryStream();
				var writer = new BinaryWriter(ms);
				writer.Write((byte)1);
				writer.Write((byte)0);
				for (int i = indexBegin; i < DataPointList.Count; i++)
				{
					// A point not yet forced but marked Force is sent with its value; a forced
					// point whose Force flag was cleared is sent alone to release it; a forced
					// point whose value changed is sent again with the new value.
					if (!DataPointList[i].IsForced)
					{
						if (DataPointList[i].Force)
						{
							writer.Write(DataPointList[i].Id - 1 | 0x80000000);
							writer.Write(DataPointList[i].GetForceValue());
							countPoints++;
						}
					}
					else if (DataPointList[i].IsForced)
					{
						if (!DataPointList[i].Force)
						{
							writer.Write(DataPointList[i].Id - 1);
							countPoints++;
						}
						else if (DataPointList[i].ForceValueChanged())
						{
							writer.Write(DataPointList[i].Id - 1 | 0x80000000);
							writer.Write(DataPointList[i].GetForceValue());
							countPoints++;
						}
					}
					
					// A batch is sent once the buffer reaches 230 bytes, or at the last point when
					// it holds at least 4 bytes. Before sending, the count byte at offset 1 is
					// patched in, and the stream is then emptied for the next batch.
					if (ms.Length >= 230 || (i == DataPointList.Count - 1 && ms.Length >= 4))
					{
						writer.Seek(1, SeekOrigin.Begin);
						writer.Write((byte)countPoints);

						buf = master.CmdDataPoint(1, ms.ToArray());
						ms.SetLength(0);
						// The next batch starts with its own command and count bytes.
						writer.Write((byte)1);
						writer.Write((byte)0);
						if (buf != null)
						{
							indexBegin = i;
							countPoints = 0;
						}
					}
				}

				// Values are read in windows: each point adds its type size plus one flag byte to
				// lenTotal, and a request goes out when that reaches 238 or at the last point. If
				// a type's size is 2, each point costs 3 bytes, so the 80th point brings lenTotal
				// to 240 and the first window covers indexes 0 to 79.
				indexBegin = 0;
				countPoints = 0;
				for (int i = indexBegin; i < DataPointList.Count; i++)
				{
					lenTotal = lenTotal + CPSlaveViewModel.CPGetDataTypeSize(DataPointList[i].Type) + 1;
					countPoints++;
					if ((lenTotal >= 238) || (i == DataPointList.Count - 1 && lenTotal >= 2))
					{
						// The stream is emptied and rewritten from offset 0, so the request holds
						// only command byte 0, the 32-bit start index and the point count.
						ms.SetLength(0);
						writer.Seek(0, SeekOrigin.Begin);
						writer.Write((byte)0);
						writer.Write(indexBegin);
						writer.Write((byte)countPoints);
						using (var replyStream = new MemoryStream(master.CmdDataPoint(1, ms.ToArray())))
						{
							using (var reader = new BinaryReader(replyStream))
							{
								// A zero status byte means the reply holds, for each point, a
								// force flag and then the value bytes for its type: 1 for Bool, 2
								// for Int16 and 4 for UInt32 and Int32. Any other status leaves
								// the points of this window unchanged.
								if (reader.ReadByte() == 0)
								{
									for (int j = indexBegin; j < indexBegin + countPoints; j++)
									{
										DataPointList[j].IsForced = reader.ReadBoolean();
										if (DataPointList[j].Type == DataTypes.kDataTypeBool)
										{
											DataPointList[j].SetData(reader.ReadBytes(1));
										}
										else if (DataPointList[j].Type == DataTypes.kDataTypeInt16)
										{
											DataPointList[j].SetData(reader.ReadBytes(2));
										}
										else if (DataPointList[j].Type == DataTypes.kDataTypeUInt32)
										{
											DataPointList[j].SetData(reader.ReadBytes(4));
										}
										else if (DataPointList[j].Type == DataTypes.kDataTypeInt32)
										{
											DataPointList[j].SetData(reader.ReadBytes(4));
										}
									}
								}
							}
						}
						lenTotal = 0;
						// The next window starts at the point after the last one requested, with
						// the count and length reset.
						indexBegin = i + 1;
						countPoints = 0;
					}
				}
				writer.Close();
				ms.Close();
				
				return true;
			}
			catch (ModbusException)
			{
			}
			catch (Exception )
			{
			}
			OnlineStatus = (int)Enums.OnlineStatusValue.Offline;
			return false;
		}

		/// <summary>
		/// Decodes a config.dat image into this view model: it checks the CRC and the version,
		/// drops the existing com tasks, rebuilds one task for each configured slot from 2 up, and
		/// sets the Ethernet, SNTP and redundancy properties. The decoded struct is kept in
		/// cpu2Config.
		/// </summary>
		public bool ConfigureDeviceFromBytes(byte[] cfg)
		{
			ThrowIf.Argument.IsNull(cfg, "cfg");

			// A Modbus CRC-16 computed over data that includes its own CRC comes out as zero when
			// nothing is corrupted, so any nonzero result rejects the buffer before decoding.
			var crc = ModbusUtility.CalculateCrc(ref cfg);
			if (crc[0] != 0 || crc[1] != 0)
			{
				throw new BrokenConfigException("Битая конфигурация");
			}

			// контроль версии конфигурации НП
			if (cfg[0] != 4)
			{
				throw new NotSupportedConfigVersionException("Неподдерживаемая версия конфигурации");
			}

			var globalConfig = cfg.FromBytes<CPU2_GlobalConfig>();

			// The com tasks held before give way to those of this configuration.
			foreach (var comTask in ComTaskCollection.ToList())
			{
				// The loop runs over a copy of the collection, because the handler removes each
				// task from ComTaskCollection.
				Shell_ExplorerItemRemovedEvent(this, new ExplorerItemRemovedEventArgs((IExplorerItem)comTask));
			}

			// Holds slots already used as port B of a redundant pair, so the outer loop does not
			// create a second task for them. The loop starts at 2 because slots 0 and 1 are COM1
			// and USB, which Serialize always fills with fixed entries.
			var comPortConfigNo = new List<int>();
			for (int i = 2; i < globalConfig.Tasks.Length; i++)
			{
				if (!comPortConfigNo.Contains(i))
				{
					var item = globalConfig.Tasks[i];

					if (item.TaskType != (byte)ComTaskType.None)
					{
						var comTaskType = (ComTaskType)item.TaskType;

						IComTask comTask = null;

						try
						{
							// порты 0 и 1 (USB и COM1) не конфигурируются
							comTask = AddComTask(ComTaskTypeHelper.ToString(comTaskType), comTaskType);
						}
						catch (ArgumentException)
						{
							// A task type the factory rejects is skipped, and its slot stays
							// without a task.
							continue;
						}

						// Every branch attaches the task to serialPortCollection[i], the port that
						// owns slot i, and copies its baud rate code.
						if (comTask.Type == ComTaskType.MdbServer)
						{
							((ComTaskMdbServerViewModel)comTask).ComPortA = serialPortCollection[i];
							((ComTaskMdbServerViewModel)comTask).BaudrateCode = (BaudrateCodes)item.FlowSpeed;
						}
						else if (comTask.Type == ComTaskType.UserDef)
						{
							((ComTaskUserDefViewModel)comTask).ComPortA = serialPortCollection[i];
							var comTaskUserDef = (ComTaskUserDefViewModel)comTask;
							// Param and Delays together form a 16-bit word: bits 0-1 data bits,
							// 2-4 parity, 5-6 stop bits, 7-8 handshake. For example Param 0x85
							// with Delays 0x01 gives 0x185, which decodes to data bits 1, parity
							// 1, stop bits 0 and handshake 3.
							ushort parameters = (ushort)((item.Delays << 8) | item.Param);
							comTaskUserDef.BaudrateCode = (BaudrateCodes)item.FlowSpeed;
							comTaskUserDef.DataBits = (DataBits)(byte)(item.Param & 3);
							comTaskUserDef.Parity = (Parity)(byte)((item.Param & 28) >> 2);
							comTaskUserDef.StopBits = (StopBits)(byte)((item.Param & 96) >> 5);
							comTaskUserDef.Handshake = (Handshake)(byte)((parameters & 384) >> 7);
						}
						else if (comTask.Type == ComTaskType.Trassa)
						{
							var comTaskTrassa = (ComTaskTrassaViewModel)comTask;
							comTaskTrassa.ComPortA = serialPortCollection[i];
							comTaskTrassa.GetAvailableComPortsA();
							
							comTaskTrassa.BaudrateCode = (BaudrateCodes)item.FlowSpeed;
							// Delays holds the timeout divided by 10: 5 gives 50. Serialize
							// divides by 10 again, so a timeout of 55 is saved as 5 and reloads as
							// 50.
							comTaskTrassa.Timeout = (ushort)(item.Delays * 10);

							// Param 1 to 3 is a redundant pair number: the first later slot whose
							// entry Equals this one becomes port B and is marked as used, so that
							// slot gets no task of its own.
							if (item.Param >= 1 && item.Param <= 3)
							{
								for (int j = i + 1; j < globalConfig.Tasks.Length; j++)
								{
									if (globalConfig.Tasks[j].Equals(item))
									{
										comTaskTrassa.IsRedund = true;
										comTaskTrassa.ComPortB = serialPortCollection[j];
										comTaskTrassa.GetAvailableComPortsB();
										comPortConfigNo.Add(j);
										break;
									}
								}
							}
						}
						else if (comTask.Type == ComTaskType.MasterIO)
						{
							((ComTaskMdbMServerViewModel)comTask).ComPortA = serialPortCollection[i];
							((ComTaskMdbMServerViewModel)comTask).BaudrateCode = (BaudrateCodes)item.FlowSpeed;
						}
						else if (comTask.Type == ComTaskType.AsyncIO)
						{
							((ComTaskAsyncIOViewModel)comTask).ComPortA = serialPortCollection[i];
							((ComTaskAsyncIOViewModel)comTask).BaudrateCode = (BaudrateCodes)item.FlowSpeed;
						}
						else if (comTask.Type == ComTaskType.AsyncTrassa)
						{
							((ComTaskAsyncTrassaViewModel)comTask).ComPortA = serialPortCollection[i];
							((ComTaskAsyncTrassaViewModel)comTask).BaudrateCode = (BaudrateCodes)item.FlowSpeed;
						}
						else if (comTask.Type == ComTaskType.CPMaster)
						{
							var comTaskCPMaster = (CPU2ComTaskCPMasterViewModel)comTask;
							comTaskCPMaster.ComPortA = serialPortCollection[i];
							comTaskCPMaster.GetAvailableComPortsA();
							comTaskCPMaster.BaudrateCode = (BaudrateCodes)item.FlowSpeed;
							comTaskCPMaster.Timeout = (ushort)(item.Delays * 10);
							// Same pairing rule as for Trassa: a later slot with an equal entry
							// becomes port B.
							if (item.Param >= 1 && item.Param <= 3)
							{
								for (int j = i + 1; j < globalConfig.Tasks.Length; j++)
								{
									if (globalConfig.Tasks[j].Equals(item))
									{
										comTaskCPMaster.IsRedund = true;
										comTaskCPMaster.ComPortB = serialPortCollection[j];
										comTaskCPMaster.GetAvailableComPortsB();
										comPortConfigNo.Add(j);
										break;
									}
								}
							}
						}
					}
				}
			}

			//IP конфиг
			EthPortCollection[0].IpAddress = new IPAddress(globalConfig.IPConfig[0].TargetIP);
			// IPConfig[0] and IPConfig[1] feed the Ethernet ports at the same indexes, so the
			// order of EthPortCollection matters.
			EthPortCollection[0].IpMask = new IPAddress(globalConfig.IPConfig[0].NetMask);
			EthPortCollection[0].IpGateway = new IPAddress(globalConfig.IPConfig[0].DefaultGateway);
			EthPortCollection[1].IpAddress = new IPAddress(globalConfig.IPConfig[1].TargetIP);
			EthPortCollection[1].IpMask = new IPAddress(globalConfig.IPConfig[1].NetMask);
			EthPortCollection[1].IpGateway = new IPAddress(globalConfig.IPConfig[1].DefaultGateway);

			//SNTP конфиг
			Sntp1Addr = new IPAddress(globalConfig.SNTPConfig[0].IpAddress);
			Sntp1Port = globalConfig.SNTPConfig[0].Port;
			// Timeout and period go through the property setters, which multiply by 1000, and
			// Serialize reads them back through the getters, which divide by 1000. The file value
			// therefore round-trips as long as it is at most 4294967, so that value * 1000 fits in
			// uint.
			Sntp1Timeout = globalConfig.SNTPConfig[0].Timeout;
			Sntp1SyncPeriod = globalConfig.SNTPConfig[0].UpdateDelay;
			Sntp2Addr = new IPAddress(globalConfig.SNTPConfig[1].IpAddress);
			Sntp2Port = globalConfig.SNTPConfig[1].Port;
			Sntp2Timeout = globalConfig.SNTPConfig[1].Timeout;
			Sntp2SyncPeriod = globalConfig.SNTPConfig[1].UpdateDelay;

			// Kept so that Serialize can reuse the fields that are not exposed as properties, such
			// as wFlags, watchdog, time-sync settings, DNS and ping addresses.
			cpu2Config = globalConfig;

			// Either redundant TCP task type turns redundancy on and selects the matching
			// RedundancyType; any other value turns it off.
			if (globalConfig.IPTasks[1] == (uint)IPTasksType.RedundantMODBUSTCP || globalConfig.IPTasks[1] == (uint)IPTasksType.RedundantMODBUSTCP_SCADA)
			{
				UseRedund = true;
				if (globalConfig.IPTasks[1] == (uint)IPTasksType.RedundantMODBUSTCP)
				{
					RedundancyType = RedundancyTypes.iPSwitchP2P;
				}
				else
				{
					RedundancyType = RedundancyTypes.iPSwitchNotP2P;
				}
				RedundIPAddress = new IPAddress(globalConfig.RedundIP);
			}
			else
			{	
				// UI не предусматривает задания данных значений, 
				// поэтому выставление по умолчанию
				UseRedund = false;
				RedundIPAddress = new IPAddress(0);
			}
			return true;
		}

		/// <summary>
		/// Builds the files in a new random temporary folder under local application data and
		/// passes that folder to the path overload, which uploads them and reboots the device.
		/// </summary>
		public override bool WriteConfigToDevice(IConnection connection)
		{
			// Сохраняем конфигурацию во временные файлы
			var pathCfgFiles = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Temp\"
									+ Path.GetRandomFileName();
			SaveConfig(pathCfgFiles);

			return WriteConfigToDevice(pathCfgFiles);
		}

		/// <summary>
		/// A null path throws; otherwise the files are built and written into cfgPath.
		/// </summary>
		public override bool SaveConfig(string cfgPath)
		{
			ThrowIf.Argument.IsNull(cfgPath, "cfgPath");

			return BuildConfigFiles(cfgPath);
		}

		/// <summary>
		/// Runs Compile first, creates the folder if needed, then writes the files; false from
		/// either step is returned as false.
		/// </summary>
		private bool BuildConfigFiles(string cfgPath)
		{
			if (!Compile(false))
			{
				return false;
			}
			
			if (!Directory.Exists(cfgPath))
			{
				Directory.CreateDirectory(cfgPath);
			}

			if (WriteConfigFiles(cfgPath))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Builds the configuration files (Compile, WriteConfigFiles) into a new temporary folder, as
		/// WriteConfigToDevice does before sending them.
		/// </summary>
		public override bool Build()
		{
			return BuildConfigFiles(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Temp\"
									+ Path.GetRandomFileName());
		}

		private bool Compile(bool checkConfig)
		{
			return true;
		}

		/// <summary>
		/// Writes both files into a temp subfolder first, then deletes every *.dat file at the top
		/// of the target folder and moves the new files up. If either serialization returns null,
		/// the method stops before that deletion, so the target folder's files stay as they were.
		/// ConfigId is incremented on every call, even one that then fails.
		/// </summary>
		private bool WriteConfigFiles(string cfgPath)
		{
			string dirPath = cfgPath;
			cfgPath = cfgPath + @"\" + "temp";

			Directory.CreateDirectory(cfgPath);

			// Создаем конфигурацию УСО

			ConfigId++;
			byte[] passportBytes = Serialize();
			if (passportBytes == null)
				return false;
			File.WriteAllBytes(cfgPath + @"\" + GlobalConfigFileName, passportBytes);

			passportBytes = GetCPDevicesCfg();
			if (passportBytes == null)
				return false;
			File.WriteAllBytes(cfgPath + @"\" + CPDevConfigFileName, passportBytes);

			// Удаляем лишние файлы 
			var dir = new DirectoryInfo(dirPath);
			foreach (var fileInfo in dir.GetFiles("*.dat"))
				fileInfo.Delete();

			// Перемещаем записанные файлы
			var tempFiles = Directory.GetFiles(cfgPath);
			string userDirPath = dirPath;

			foreach (string tempFile in tempFiles)
			{
				string file = Path.GetFileName(tempFile);
				string userFile = Path.Combine(userDirPath, file);
				File.Move(tempFile, userFile);
			}
			
			Directory.Delete(cfgPath, true);

			return true;
		}

#region Перезапись конфигурации в устройство
		/// <summary>
		/// Sends config.dat, then cpdevconf.dat, then every other file at the top of the folder by
		/// TFTP to the device's root. A missing file is skipped, and any nonzero TFTP result logs a
		/// warning and returns false. When every upload succeeds the device is sent a reboot
		/// command at unit 1, and a Modbus error there also returns false.
		/// </summary>
		public override bool WriteConfigToDevice(string pathCfgFiles)
		{
			ThrowIf.Argument.IsNull(pathCfgFiles, "pathCfgFiles");

			IConnection connection = shell.Connection;
			ModbusMaster master = connection.ModbusMaster;
			System.Net.IPAddress ipAddress = IPAddress.Parse(connection.IPAddress);

			if (File.Exists(pathCfgFiles + @"\" + GlobalConfigFileName) &&
				TftpClient.Upload(ipAddress, @"c:\" + GlobalConfigFileName,
									pathCfgFiles + @"\" + GlobalConfigFileName) != 0)
			{
				shell.Logger.Warn("Не удалось отправить " + GlobalConfigFileName);
				return false;
			}

			if (File.Exists(pathCfgFiles + @"\" + CPDevConfigFileName) &&
				TftpClient.Upload(ipAddress, @"c:\" + CPDevConfigFileName,
									pathCfgFiles + @"\" + CPDevConfigFileName) != 0)
			{
				shell.Logger.Warn("Не удалось отправить cpdevconf.dat");
				return false;
			}

			// Отправка конфигов на устройство
			string[] files = Directory.GetFiles(pathCfgFiles);
			var copyFileList = new List<string>();
			foreach (string filename in files)
			{
				copyFileList.Add(filename);
			}
			// The two main files were sent already, so they are taken out of the list of remaining
			// files.
			copyFileList.Remove(pathCfgFiles + @"\" + GlobalConfigFileName);
			copyFileList.Remove(pathCfgFiles + @"\" + CPDevConfigFileName);
			foreach (string filename in copyFileList)
			{
				if (File.Exists(filename) &&
					TftpClient.Upload(ipAddress, @"c:\" + Path.GetFileName(filename), filename) != 0)
				{
					shell.Logger.Warn("Не удалось отправить " + Path.GetFileName(filename));
					return false;
				}
			}

			// перезагрузка УСО

			try
			{
				master.RebootDevice(1);
			}
			catch (ModbusException)
			{
				shell.Logger.Warn("Ошибка отправки конфигурации на устройство");
				return false;
			}

			shell.Logger.Info("Конфигурация успешно отправлена");
			shell.Logger.Info("Перезагрузка устройства");

			return true;
		}
#endregion

#region Сериализация

		/// <summary>
		/// Builds the config.dat image. Missing arrays are filled, the IP task and redundancy
		/// fields are rewritten, every port slot is rebuilt from ComTaskCollection, and the
		/// Ethernet and SNTP values come from the properties. Version is set to 4, Length to the
		/// marshalled struct size, and a CRC fills the last two bytes.
		/// </summary>
		public override byte[] Serialize()
		{
			// устранение null-ов, которые могут быть, если конфиг загружен из устройства
			// в этом случае сопоставить только существующие задачи
			if (cpu2Config.Tasks == null)
			{
				// Ten slots, one for each port in serialPortCollection.
				cpu2Config.Tasks = new CPU2_ComTasksConfigEx[10];
			}

			if (cpu2Config.IPConfig == null)
			{
				cpu2Config.IPConfig = new CPU2_TcpIPConfig[2];
			}

			if (cpu2Config.IPTasks == null)
			{
				cpu2Config.IPTasks = new uint[2];
			}

			if (cpu2Config.RedundIP == null)
			{
				cpu2Config.RedundIP = new byte[4];
			}

			// Slot 0 is always MODBUS_TCP; slot 1 depends on UseRedund and RedundancyType, and
			// this is the form ConfigureDeviceFromBytes reads back.
			cpu2Config.IPTasks[0] = (uint)IPTasksType.MODBUS_TCP;

			if (UseRedund)
			{
				if (RedundancyType == RedundancyTypes.iPSwitchP2P)
				{
					cpu2Config.IPTasks[1] = (uint)IPTasksType.RedundantMODBUSTCP;
				}
				else
				{
					cpu2Config.IPTasks[1] = (uint)IPTasksType.RedundantMODBUSTCP_SCADA;
				}
				cpu2Config.RedundIP = RedundIPAddress.GetAddressBytes();
			}
			else
			{
				cpu2Config.IPTasks[1] = (uint)IPTasksType.MODBUS_TCP;
				cpu2Config.RedundIP[0] = 0;
				cpu2Config.RedundIP[1] = 0;
				cpu2Config.RedundIP[2] = 0;
				cpu2Config.RedundIP[3] = 0;
			}

			if (cpu2Config.Reserved == null)
			{
				cpu2Config.Reserved = new byte[16];
			}

			//сбрасываем
			for (int i = 0; i < cpu2Config.Tasks.Length; i++)
			{
				// Every slot is cleared first, so the slot of a port whose task was removed ends
				// up as None. Slots 0 and 1 are then fixed to COM1 as UART command at 57600 and
				// USB as Modbus server at 230400.
				cpu2Config.Tasks[i].FlowSpeed = 0;
				cpu2Config.Tasks[i].TaskType = (byte)ComTaskType.None;
				cpu2Config.Tasks[i].Param = 0;
				cpu2Config.Tasks[i].Delays = 0;
			}
			var com1 = new CPU2_ComTasksConfigEx()
			{
				FlowSpeed = (byte)BaudrateCodes.BR57600,
				TaskType = (byte)ComTaskType.UartCommand,
				Param = 0,
				Delays = 0
			};
			cpu2Config.Tasks[0] = com1;
			var usb = new CPU2_ComTasksConfigEx()
			{
				FlowSpeed = (byte)BaudrateCodes.BR230400,
				TaskType = (byte)ComTaskType.MdbServer,
				Param = 1,
				Delays = 0
			};
			cpu2Config.Tasks[1] = usb;
			// задачи на com-портах
			int redundPairNo = 0;
			// redundPairNo numbers redundant pairs from 1: each Trassa or CP master task with a
			// port B takes the next number, and the same entry goes into both of its slots, which
			// is how ConfigureDeviceFromBytes finds the pair again. Two such tasks get Param 1 and
			// 2.
			foreach (var item in ComTaskCollection)
			{
				if (item.ComPortA != null)
				{
					var cpu2TaskConfigA = new CPU2_ComTasksConfigEx();
					// A port's index in serialPortCollection is its slot; a port that is not in
					// the list gives -1, and the bounds checks below then write nothing for it.
					var comA = serialPortCollection.IndexOf(item.ComPortA as SerialPortViewModel);
					CPU2_ComTasksConfigEx cpu2TaskConfigB = new CPU2_ComTasksConfigEx();
					int comB = -1;
					IComPortRedundantable redundantComTask = item as IComPortRedundantable;
					if (redundantComTask != null)
					{
						comB = serialPortCollection.IndexOf(redundantComTask.ComPortB);
					}

					if (item.Type == ComTaskType.MdbServer)
					{
						var mdbServerTask = (ComTaskMdbServerViewModel)item;
						cpu2TaskConfigA.FlowSpeed = (byte)mdbServerTask.BaudrateCode;
						cpu2TaskConfigA.TaskType = (byte)mdbServerTask.Type;
						cpu2TaskConfigA.Param = 1;
					}
					else if (item.Type == ComTaskType.UserDef)
					{
						var userDefTask = (ComTaskUserDefViewModel)item;
						// The reverse of the decoding in ConfigureDeviceFromBytes: data bits in
						// bits 0-1, parity in 2-4, stop bits in 5-6 and handshake in 7-8; the low
						// byte goes to Param and the high byte to Delays.
						var param = (ushort)((byte)userDefTask.DataBits |
										   ((byte)userDefTask.Parity) << 2 |
											((byte)userDefTask.StopBits) << 5 |
											((byte)userDefTask.Handshake) << 7);
						cpu2TaskConfigA.FlowSpeed = (byte)userDefTask.BaudrateCode;
						cpu2TaskConfigA.TaskType = (byte)userDefTask.Type;
						cpu2TaskConfigA.Param = (byte)(param & 0xFF);
						cpu2TaskConfigA.Delays = (byte)(param >> 8);
					}
					else if (item.Type == ComTaskType.Trassa)
					{
						var trassaTask = (ComTaskTrassaViewModel)item;
						cpu2TaskConfigA.FlowSpeed = (byte)trassaTask.BaudrateCode;
						cpu2TaskConfigA.TaskType = (byte)trassaTask.Type;
						// The timeout is stored divided by 10, so a timeout of 120 is saved as 12.
						cpu2TaskConfigA.Delays = (byte)(trassaTask.Timeout / 10);
						// если есть резервный порт, то задаём номер пары
						if (trassaTask.ComPortB != null)
						{
							cpu2TaskConfigA.Param = (byte)(++redundPairNo);
						}
						else
						{
							cpu2TaskConfigA.Param = 0;
						}
						// добавляем второй порт последним
						cpu2TaskConfigB = cpu2TaskConfigA;
					}
					else if (item.Type == ComTaskType.MasterIO)
					{
						var masterIOTask = (ComTaskMdbMServerViewModel)item;
						cpu2TaskConfigA.FlowSpeed = (byte)masterIOTask.BaudrateCode;
						cpu2TaskConfigA.TaskType = (byte)masterIOTask.Type;
					}
					else if (item.Type == ComTaskType.AsyncIO)
					{
						var asyncIOTask = (ComTaskAsyncIOViewModel)item;
						cpu2TaskConfigA.FlowSpeed = (byte)asyncIOTask.BaudrateCode;
						cpu2TaskConfigA.TaskType = (byte)asyncIOTask.Type;
					}
					else if (item.Type == ComTaskType.AsyncTrassa)
					{
						var asyncTrassaTask = (ComTaskAsyncTrassaViewModel)item;
						cpu2TaskConfigA.FlowSpeed = (byte)asyncTrassaTask.BaudrateCode;
						cpu2TaskConfigA.TaskType = (byte)asyncTrassaTask.Type;
					}
					else if (item.Type == ComTaskType.CPMaster)
					{
						var cpMasterTask = (CPU2ComTaskCPMasterViewModel)item;
						cpu2TaskConfigA.FlowSpeed = (byte)cpMasterTask.BaudrateCode;
						cpu2TaskConfigA.TaskType = (byte)cpMasterTask.Type;
						cpu2TaskConfigA.Delays = (byte)(cpMasterTask.Timeout / 10);
						if (cpMasterTask.ComPortB != null)
						{
							cpu2TaskConfigA.Param = (byte)(++redundPairNo);
						}
						else
						{
							cpu2TaskConfigA.Param = 0;
						}
						cpu2TaskConfigB = cpu2TaskConfigA;
					}

					// Only indexes inside the Tasks array are written; a port missing from
					// serialPortCollection gives -1, and nothing is written for it.
					if (comA >= 0 && comA < cpu2Config.Tasks.Length)
					{
						cpu2Config.Tasks[comA] = cpu2TaskConfigA;
					}
					
					if (comB >= 0 && comB < cpu2Config.Tasks.Length)
					{
						cpu2Config.Tasks[comB] = cpu2TaskConfigB;
					}
				}
			}

			// Addresses, masks and gateways come from the Ethernet ports; DNS and ping addresses
			// are taken from cpu2Config, so they keep whatever was loaded, or default values if
			// nothing was loaded.
			var cpu2IpRouteConfigs = new CPU2_TcpIPConfig[2];

			var ethA = EthPortCollection[0];
			cpu2IpRouteConfigs[0].TargetIP = ethA.IpAddress.GetAddressBytes();
			cpu2IpRouteConfigs[0].NetMask = ethA.IpMask.GetAddressBytes();
			cpu2IpRouteConfigs[0].DefaultGateway = ethA.IpGateway.GetAddressBytes();
			cpu2IpRouteConfigs[0].DNSServer = cpu2Config.IPConfig[0].DNSServer;
			cpu2IpRouteConfigs[0].PingAddr = cpu2Config.IPConfig[0].PingAddr;

			var ethB = EthPortCollection[1];
			cpu2IpRouteConfigs[1].TargetIP = ethB.IpAddress.GetAddressBytes();
			cpu2IpRouteConfigs[1].NetMask = ethB.IpMask.GetAddressBytes();
			cpu2IpRouteConfigs[1].DefaultGateway = ethB.IpGateway.GetAddressBytes();
			cpu2IpRouteConfigs[1].DNSServer = cpu2Config.IPConfig[1].DNSServer;
			cpu2IpRouteConfigs[1].PingAddr = cpu2Config.IPConfig[1].PingAddr;

			var sntpConfigs = new CPU2_SNTP_Config[2];

			// The address bytes are read as a uint in machine byte order, which matches the uint
			// that ConfigureDeviceFromBytes passed to new IPAddress when it loaded the value.
			sntpConfigs[0].IpAddress = BitConverter.ToUInt32(IPAddress.Parse(Sntp1Addr.ToString()).GetAddressBytes(), 0);
			sntpConfigs[0].Port = Sntp1Port;
			sntpConfigs[0].Timeout = Sntp1Timeout;
			sntpConfigs[0].UpdateDelay = Sntp1SyncPeriod;

			sntpConfigs[1].IpAddress = BitConverter.ToUInt32(IPAddress.Parse(Sntp2Addr.ToString()).GetAddressBytes(), 0);
			sntpConfigs[1].Port = Sntp2Port;
			sntpConfigs[1].Timeout = Sntp2Timeout;
			sntpConfigs[1].UpdateDelay = Sntp2SyncPeriod;

			// Ориентируясь на старое поведение, важен wFlags == 6
			cpu2Config.wFlags = 6;

			var resultConfig = new CPU2_GlobalConfig()
			{
				Version = 4,
				Length = cpu2Config.Length,
				IPConfig = cpu2IpRouteConfigs,
				IPTasks = cpu2Config.IPTasks,
				RedundIP = cpu2Config.RedundIP,
				wFlags = cpu2Config.wFlags,
				Tasks = cpu2Config.Tasks,
				WatchDogTimeout = cpu2Config.WatchDogTimeout,
				RTCPresent = cpu2Config.RTCPresent,
				TimeSyncCfg = cpu2Config.TimeSyncCfg,
				SNTPConfig = sntpConfigs,
				Reserved = cpu2Config.Reserved
			};

			// Length is the marshalled struct size converted to a byte, so the struct must stay at
			// most 255 bytes or Convert.ToByte throws. The CRC covers every byte except the last
			// two and is stored in those two bytes, which is what ConfigureDeviceFromBytes checks.
			var length = Convert.ToByte(Marshal.SizeOf(typeof(CPU2_GlobalConfig)));
			resultConfig.Length = length;

			var retValue = resultConfig.GetBytes();
			var crc = ModbusUtility.CalculateCrc(retValue, (byte)(length - 2));
			retValue[length - 2] = crc[0];
			retValue[length - 1] = crc[1];

			return retValue;
		}

		/// <summary>
		/// Builds cpdevconf.dat: a blank header block, then the serialized data of every CP master
		/// task. The block is then overwritten with the real header, version 1 and config id 1, and
		/// a CRC32 over everything from byte 12 on is written at offset 8. Size is the total length
		/// minus 4.
		/// </summary>
		public byte[] GetCPDevicesCfg()
		{
			byte[] configData = null;
			using (var ms = new MemoryStream())
			{
				using (var writer = new BinaryWriter(ms))
				{
					CPDeviceConfigFile blankConfigFile = new CPDeviceConfigFile();
					writer.Write(blankConfigFile.GetBytes());

					foreach (IComTask item in ComTaskCollection)
					{
						if (item is CPU2ComTaskCPMasterViewModel)
						{
							writer.Write(item.Serialize());
						}
					}
				}
				configData = ms.ToArray();
			}

			var header = new Cross500FileHeader()
			{
				Signature = ModbusUtility.ReverseBytes(0x43353030u),
				Size = (uint)configData.Length - 4,
				CRC32 = uint.MaxValue,
				Type = (byte)Cross500FileType.ComTask,
				Reserved = new byte[18]
			};

			var configFile = new CPDeviceConfigFile()
			{
				FileHeader = header,
				Version = 1,
				ConfigId = 1
			};

			// A MemoryStream over the existing array writes into configData in place, so the real
			// header replaces the blank one without changing the array length.
			using (var ms = new MemoryStream(configData))
			{
				using (var writer = new BinaryWriter(ms))
				{
					writer.Seek(0, SeekOrigin.Begin);
					writer.Write(configFile.GetBytes());
				}
			}

			// The CRC is taken after the header is written, so it covers the version and id fields
			// but not the first 12 bytes, which include the CRC field itself at offset 8.
			var crc32 = Crc32.crc32(uint.MaxValue, ref configData, 12, configData.Length - 12);

			using (var ms = new MemoryStream(configData))
			{
				using (var writer = new BinaryWriter(ms))
				{
					writer.Seek(8, SeekOrigin.Begin);
					writer.Write(crc32);
				}
			}

			return configData;
		}

		/// <summary>
		/// Parses cpdevconf.dat. It returns without changes if the signature, the 16 MiB size
		/// limit, the CRC32 from byte 12, the type, version 1 or config id 1 do not match. Each
		/// record after the header becomes a slave device added to the CP master task whose port A
		/// Id equals the record's PortA, and a record with no such task throws
		/// BrokenConfigException.
		/// </summary>
		public void SetCPDevicesCfg(byte[] fileData)
		{
			ThrowIf.Argument.IsNull(fileData, "fileData");

			if (fileData.Length == 0)
				return;

			using (MemoryStream ms = new MemoryStream(fileData))
			{
				using (BinaryReader reader = new BinaryReader(ms))
				{
					var data = reader.ReadBytes(Marshal.SizeOf(typeof(CPDeviceConfigFile)));
					var fileConfig = data.FromBytes<CPDeviceConfigFile>();
					if (fileConfig.FileHeader.Signature != ModbusUtility.ReverseBytes(0x43353030u))
						return;

					if (fileConfig.FileHeader.Size > (1024 * 1024 * 16))
						return;

					uint crc32 = Crc32.crc32(uint.MaxValue, ref fileData, 12, fileData.Length - 12);

					if (fileConfig.FileHeader.CRC32 != crc32)
						return;

					if (fileConfig.FileHeader.Type != (byte)Cross500FileType.ComTask)
						return;

					if (fileConfig.Version != 1)
						return;

					if (fileConfig.ConfigId != 1)
						return;

					while (reader.BaseStream.Position != reader.BaseStream.Length)
					{
						data = reader.ReadBytes(Marshal.SizeOf(typeof(CPDeviceDescription)));
						var deviceDescription = data.FromBytes<CPDeviceDescription>();
						var portNum = deviceDescription.PortA;

						// Находим задачу CPMaster из сконфигурированного порта
						var cpMasterForNewPort = ComTaskCollection.OfType<CPU2ComTaskCPMasterViewModel>().FirstOrDefault(x => x.ComPortA != null && x.ComPortA.Id == portNum);
						if (cpMasterForNewPort == null)
						{
							throw new BrokenConfigException("Не удалось найти связанную с портом задачу");
						}

						int size = 0;
						// After the description comes a variable table: a count byte, that many
						// bytes and that many 16-bit words; the table is read only to move past
						// it, while size adds up its length.
						byte countVars = reader.ReadByte();
						size += 1;
						for (int i = 0; i < countVars; i++)
						{
							reader.ReadByte();
							size += 1;
						}
						for (int i = 0; i < countVars; i++)
						{
							reader.ReadUInt16();
							size += 2;
						}

						// The device data length is the record Size minus the description struct
						// and the variable table. With Size 60, a 20-byte description and 2
						// variables (1 + 2 + 4 = 7 bytes), 33 bytes are left.
						ushort cfgSize = (ushort)(deviceDescription.Size - Marshal.SizeOf(typeof(CPDeviceDescription)) - size);
						data = reader.ReadBytes(cfgSize);
						CPSlaveViewModel newDevice = (CPSlaveViewModel)DeviceViewModelFactory.Create((DeviceType)deviceDescription.Type, data);
						newDevice.Address = deviceDescription.Address;
						cpMasterForNewPort.AddDevice(newDevice);
					}
				}
			}
		}

		/// <summary>
		/// Lists the task types the ports allow: six types when any CPU port exists, plus Trassa
		/// and CPMaster when any CCPU port exists. InitializePorts adds ports of both kinds, so
		/// both groups are included here.
		/// </summary>
		public List<ComTaskType> GetAvailableComTaskTypes()
		{
			var types = new List<ComTaskType>();

			bool useCPUPorts = false;
			bool useCCPUPorts = false;

			foreach (var item in this.serialPortCollection)
			{
				if (item is CPUComPortViewModel)
				{
					useCPUPorts = true;
				}
				else if (item is CCPUComPortViewModel)
				{
					useCCPUPorts = true;
				}
			}

			if (useCPUPorts)
			{
				types.Add(ComTaskType.MdbServer);
				types.Add(ComTaskType.UserDef);
				types.Add(ComTaskType.Trassa);
				types.Add(ComTaskType.MasterIO);
				types.Add(ComTaskType.AsyncIO);
				types.Add(ComTaskType.AsyncTrassa);
			}
			if (useCCPUPorts)
			{
				types.Add(ComTaskType.Trassa);
				types.Add(ComTaskType.CPMaster);
			}

			return types;
		}
#endregion

		#region Контекстное меню
		/// <summary>
		/// Sends the reboot command to the unit address of the current connection; a Modbus error
		/// reaches the caller.
		/// </summary>
		public void Reboot()
		{
			IConnection connection = shell.Connection;

			ModbusMaster master = connection.ModbusMaster;
			byte unitId = connection.ModbusAddress;

			master.RebootDevice(unitId);
		}
		#endregion

		/// <summary>
		/// Returns the lowest address from 1 to 239 that no CP master slave uses, or 0 when all are
		/// taken; slaves at 1, 2 and 4 give 3.
		/// </summary>
		public byte GetMinimumFreeAddress()
		{
			var addrList = new List<byte>();
			foreach (var comTask in ComTaskCollection)
			{
				var cpuComTask = comTask as CPU2ComTaskCPMasterViewModel;
				if (cpuComTask != null)
				{
					foreach (var device in cpuComTask.SlaveDeviceCollection)
					{
						addrList.Add(device.Address);
					}
				}
			}

			// В диапазоне от 1 до 239
			for (byte i = 1; i <= 239; i++)
			{
				if (!addrList.Contains(i))
				{
					return i;
				}
			}

			return 0;

		}

		#region Контекстное меню
		RelayCommand addComTaskCmd;
		/// <summary>
		/// The command is created on first read and reused afterwards.
		/// </summary>
		public RelayCommand AddComTaskCmd
		{
			get
			{
				if (addComTaskCmd == null)
				{
					addComTaskCmd = new RelayCommand(AddComTaskCmdExecute, AddComTaskCmdCanExecute);
				}
				return addComTaskCmd;
			}
			private set { addComTaskCmd = value; }
		}

		/// <summary>
		/// Opens the add-task dialog centred on its owner without resizing; only an explicit true
		/// result adds a task with the chosen name and type.
		/// </summary>
		private void AddComTaskCmdExecute(object obj)
		{
			var windowManager = ShellBootstrapper.Container.GetInstance<IWindowManager>();
			var comTaskVm = new AddComTaskViewModel(this);
			dynamic settings = new ExpandoObject();
			settings.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
			settings.Title = "Добавить задачу";
			settings.ResizeMode = System.Windows.ResizeMode.NoResize;
			bool? result = windowManager.ShowDialog(comTaskVm, null, settings);
			if (result.HasValue && result.Value)
			{
				AddComTask(comTaskVm.ComTaskName, comTaskVm.SelectedComTaskType);
			}
		}
		private bool AddComTaskCmdCanExecute(object obj)
		{
			return true;
		}

		#region IAddComTaskAvailable
		/// <summary>
		/// CP master tasks are created here with this device as their owner, and other types come
		/// from the factory, whose ArgumentException reaches the caller. Every task is offered the
		/// ports from index 2 on, since COM1 and USB have fixed tasks. After each add all tasks are
		/// renumbered 0, 1, 2 and so on in collection order, and the task is added to the explorer
		/// tree.
		/// </summary>
		private IComTask AddComTask(string name, ComTaskType type)
		{
			IComTask newComTask = null;

			if (type == ComTaskType.CPMaster)
			{
				newComTask = new CPU2ComTaskCPMasterViewModel(this);
			}
			else
			{
				try
				{
					newComTask = ComTaskViewModelFactory.Create(type);
				}
				catch (ArgumentException)
				{
					throw;
				}
			}

			newComTask.Name = name;

			// порты 0 и 1 (USB и COM1) не конфигурируются
			for (int i = 2; i < serialPortCollection.Count; i++)
			{
				newComTask.AvailableComPortCollection.Add(serialPortCollection[i]);
			}
			((ComTaskBaseViewModel)newComTask).GetAvailableComPortsA();
			(newComTask as IComPortRedundantable)?.GetAvailableComPortsB();
			ComTaskCollection.Add(newComTask);
			byte indexID = 0;
			foreach (var item in ComTaskCollection)
			{
				item.Id = indexID++;
			}
			ChildItems.Add((IExplorerItem)newComTask);
			return newComTask;
		}
		#endregion
		#endregion

		#region IExplorerItem Members
		/// <summary>
		/// Adds a task requested through the message bus; the method has no await, so the task is
		/// added before the returned Task completes.
		/// </summary>
		public async System.Threading.Tasks.Task HandleAsync(OnAddComTaskMessage message, System.Threading.CancellationToken cancellationToken)
		{
			AddComTask(message.Name, message.Type);
		}
		#endregion
	}
}
