using Caliburn.Micro;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Dalmemex.Common;
using Dalmemex.Common.Log;
using Dalmemex.Common.Res;
using Dalmemex.Common.Wpf;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Core;
using Dalmemex.Configurator.Core.AdvancedMode;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Project;

namespace Dalmemex.Configurator.Workspace.ViewModels
{
    internal class WorkspaceViewModel : Conductor<Screen>.Collection.OneActive, IWorkspace
    {
        Dalmemex.Common.Log.MemoryEventTarget logTarget = new MemoryEventTarget();
        protected readonly IEventAggregator eventAggregator;
        readonly string windowTitle = ResManager.Instance.GetResourceString("ShellView_Title", CultureManager.Instance.UICulture);

        public event ConfiguratorModeChangedEventHandler ConfiguratorModeChangedEvent;
        public event AdvancedModeChangedEventHandler AdvancedModeChangedEvent;
        public event ExplorerItemRemovedEventHandler ExplorerItemRemovedEvent;

        public string Title
        {
            get { return title; }
            set { Set(ref title, value, "Title"); }
        }

        DispatcherTimer readDataTimer = new DispatcherTimer();

        public bool AdvancedMode
        {
            get { return advancedMode; }
            set
            {
                if (Set(ref advancedMode, value, "AdvancedMode"))
                {
                    if (AdvancedModeChangedEvent != null)
                        AdvancedModeChangedEvent(this, new AdvancedModeChangedEventArgs(advancedMode));
                }
            }
        }

        /// <summary>
        /// Текущий режим Конфигуратора
        /// </summary>
        public ConfiguratorMode Mode
        {
            get { return mode; }
            set
            {
                if (Set(ref mode, value, "Mode"))
                {
                    if (ConfiguratorModeChangedEvent != null)
                        ConfiguratorModeChangedEvent(this, new ConfiguratorModeChangedEventArgs(mode));
                    // Every mode change resets advanced mode, which also raises
                    // AdvancedModeChangedEvent if it was on.
                    AdvancedMode = false;
                    // These properties are computed from Mode (or from Project and Device, which
                    // change with it), so the bindings must be told explicitly that they changed.
                    NotifyOfPropertyChange("CanStartDebugging");
                    NotifyOfPropertyChange("CanStopDebugging");
                    NotifyOfPropertyChange("CanShowAdvancedModeOn");
                    NotifyOfPropertyChange("CanUploadConfigFromDeviceCmd");
                    NotifyOfPropertyChange("CanDownloadConfigToDeviceCmd");
                    NotifyOfPropertyChange("CanBuild");
                    NotifyOfPropertyChange("CanSaveProjectCmd");
                    NotifyOfPropertyChange("CanCloseProjectCmd");
                }
            }
        }

        /// <summary>
        /// Параметры подключения в режимах 'Online access' и 'Debug'
        /// </summary>
        public IConnection Connection { get; private set; }

        /// <summary>
        /// Элемент выделенный в обозревателе проекта
        /// </summary>
        public IExplorerItem ExplorerSelectedItem
        {
            get { return explorerSelectedItem; }
            set { Set(ref explorerSelectedItem, value, "ExplorerSelectedItem"); }
        }

        /// <summary>
        /// Коллекция элементов обозревателя проекта
        /// </summary>
        public ObservableCollection<IExplorerItem> ExplorerItems { get; } = new ObservableCollection<IExplorerItem>();

        /// <summary>
        /// Признак ожидания выполнения асинхронной задачи (обмена с устройством)
        /// </summary>
        public bool IsWaiting
        {
            get { return isWaiting; }
            set { Set(ref isWaiting, value, "IsWaiting"); }
        }

        public string WaitingMessage
        {
            get { return waitingMessage; }
            set { Set(ref waitingMessage, value, "WaitingMessage"); }
        }

        /// <summary>
        /// Текущий проект
        /// </summary>
        public IProject Project
        {
            get { return project; }
            private set { Set(ref project, value, "Project"); }
        }

        /// <summary>
        /// Текущее устройство Online Access или отладка
        /// </summary>
        public IDevice Device
        {
            get { return device; }
            set { Set(ref device, value, "Device"); }
        }

        /// <summary>
        /// Логгер
        /// </summary>
        public Logger Logger { get; } = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Коллекция логов
        /// </summary>
        public ObservableCollection<NLog.LogEventInfo> LogCollection { get; set; }
            = new ObservableCollection<LogEventInfo>();

        string outputText = string.Empty;
        public string OutputText
        {
            get { return outputText; }
            private set { Set(ref outputText, value, "OutputText"); }
        }

        /// <summary>
        /// Отвечает за доступность команды СохранитьПроект
        /// </summary>
        public bool CanSaveProjectCmd
        {
            get { return Project != null; }
        }

        /// <summary>
        /// Отвечает за доступность команды ЗакрытьПроект
        /// </summary>
        public bool CanCloseProjectCmd
        {
            get { return Project != null; }
        }

        public bool CanUploadConfigFromDeviceCmd
        {
            get { return Mode == ConfiguratorMode.OnlineAccess; }
        }

        /// <summary>
        /// Журнал Недавно использованных файлов
        /// </summary>
        public RecentFiles AppRecentFiles { get; private set; }

        WorkspaceInfo workspaceInfo;
        /// <summary>
        /// Параметры рабочей среды, сохраняемые между сеансами
        /// </summary>
        public WorkspaceInfo WorkspaceInfo
        {
            get { return workspaceInfo; }
            set { Set(ref workspaceInfo, value, "WorkspaceInfo"); }
        }

        public bool CanShowAdvancedModeOn
        {
            get { return Mode == ConfiguratorMode.OnlineAccess; }
        }

        public WorkspaceViewModel()
        {
            eventAggregator = ShellBootstrapper.Container.GetInstance<IEventAggregator>();
            eventAggregator.Subscribe(this);

            WorkspaceInfo = new WorkspaceInfo();

            AppRecentFiles = new RecentFiles(Properties.Workspace.Default.RecentFileList);

            Connection = ShellBootstrapper.Container.GetInstance<IConnection>();

            // Poll interval for device data in Debug and Online Access modes; the effective period
            // is longer because each tick stops the timer until its read completes.
            readDataTimer.Interval = TimeSpan.FromMilliseconds(500);
            readDataTimer.Tick += ReadDataTimer_Tick;

            // Routes every logger at Info level and above into the in-memory target that feeds the
            // log panel; the rule only takes effect on loggers that already exist after
            // ReconfigExistingLoggers.
            NLog.LogManager.Configuration.LoggingRules.Add(new NLog.Config.LoggingRule("*", LogLevel.Info, logTarget));
            logTarget.EventReceived += LogTarget_EventReceived;
            NLog.LogManager.ReconfigExistingLoggers();

            // устанавливает заголовок по умолчанию
            Title = windowTitle;
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Teardown errors are swallowed so disposal always reaches the end; logTarget is
                // skipped if SetStartPageMode throws.
                try
                {
                    SetStartPageMode();
                    logTarget.Dispose();
                }
                catch { }
            }
        }

        protected bool Set<T>(ref T field, T value, string propertyName)
        {
            // Returns false when the value is unchanged, so callers such as Mode and AdvancedMode
            // raise their events only on a real change.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            NotifyOfPropertyChange(propertyName);
            return true;
        }

        void LogTarget_EventReceived(LogEventInfo logEvent)
        {
            ThrowIf.Argument.IsNull(logEvent, "logEvent");

            // NLog may raise events from any thread; the collection is bound to the UI, so it is
            // only modified on the dispatcher thread.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                // Keeps at most 1000 entries, newest first: at 1000 entries the oldest, at index
                // 999, is removed before the new one is inserted at 0.
                if (LogCollection.Count >= 1000)
                    LogCollection.RemoveAt(999);
                LogCollection.Insert(0, logEvent);
            }));

        }

        /// <summary>
        /// Сохраняет параметры рабочей среды
        /// </summary>
        void SaveWorkspaceSettings()
        {
            Properties.Workspace.Default.Save();
        }

        /// <summary>
        /// Управляет видимостью панели обозревателя проекта
        /// </summary>
        public void ChangeExplorerPanelVisibility()
        {
            WorkspaceInfo.ExplorerPanelVisibility = !WorkspaceInfo.ExplorerPanelVisibility;
            SaveWorkspaceSettings();
        }

        /// <summary>
        /// Управляет видимостью панели Log
        /// </summary>
        public void ChangeLogPanelVisibility()
        {
            WorkspaceInfo.LogPanelVisibility = !WorkspaceInfo.LogPanelVisibility;
            SaveWorkspaceSettings();
        }

        /// <summary>
        /// Управляет видимостью панели свойств
        /// </summary>
        public void ChangeContextPanelVisibility()
        {
            WorkspaceInfo.ContextPanelVisibility = !WorkspaceInfo.ContextPanelVisibility;
            SaveWorkspaceSettings();
        }

        /// <summary>
        /// Рекурсивная функция поиска выделенного элемента в списке IExplorerItem
        /// </summary>
        /// <param name="items">Список элементов IExplorerItem</param>
        /// <returns>Выделенный элемент или null</returns>
        IExplorerItem FindSelectedItem(IList<IExplorerItem> items)
        {
            foreach (IExplorerItem item in items)
            {
                if (item.IsSelected) return item;
                if (item is IExplorerFolder)
                {
                    IExplorerItem selectedItem = FindSelectedItem((item as IExplorerFolder).ChildItems);
                    if (selectedItem != null)
                        return selectedItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Устанавливает режим стартовой страницы: закрывает проект и устройство,
        /// очищает дерево просмотра
        /// </summary>
        void SetStartPageMode()
        {
            // The selection and tree are cleared before the device and project are disposed, so
            // the view does not keep showing disposed items.
            ExplorerSelectedItem = null;
            ExplorerItems.Clear();
            if (Device != null)
            {
                // Disconnects before disposing; the device is nulled so that later Device != null
                // checks, such as in ReadDataAsync, skip it.
                Device.Disconnect();
                Device.Dispose();
                Device = null;
            }
            if (Project != null)
            {
                Project.Dispose();
                Project = null;
            }
            // The Modbus master belongs to the shared connection and is released here, so the next
            // session creates a fresh one.
            if (Connection.ModbusMaster != null)
            {
                Connection.ModbusMaster.Dispose();
                Connection.ModbusMaster = null;
            }

            Title = windowTitle;

            // Set last: mode-change handlers run only after the project, device and title have
            // been reset.
            Mode = ConfiguratorMode.StartPage;
        }

        void SaveRecentFileList()
        {
            Properties.Workspace.Default.RecentFileList = AppRecentFiles.GetRecentFileList();
            Properties.Workspace.Default.Save();
        }

        void SetDesignMode()
        {
            // Any failed or unsuitable load falls back to the start page, so Design mode is only
            // entered with a project shown in the explorer.
            if (Project == null || !(Project is IExplorerFolder))
            {
                MessageBox.Show("Не удалось открыть проект");
                SetStartPageMode();
                return;
            }
            ExplorerItems.Add(Project as IExplorerFolder);
            // The path is recorded and persisted at once, so the recent list survives a crash.
            AppRecentFiles.AddRecentFile(Project.ProjectFilePath);
            SaveRecentFileList();

            Title = project.Name + " - " + windowTitle;
            Mode = ConfiguratorMode.Design;
        }

        /// <summary>
        /// Предупреждает о потере данных при смене проекта/переходе в режим стартовой страницы и
        /// устанавливает режим в зависимости от текущего состояния
        /// </summary>
        /// <returns>true, если действительно нужно сбросить проект/общение с устройством 
        /// и перейти в режим стартовой страницы</returns>
        bool AskContinue()
        {
            // устанавливает режим стартовой страницы: закрывает проект и устройство, 
            // возвращается в исходное состояние.

            switch (Mode)
            {
                case ConfiguratorMode.Design:
                    {
                        if (MessageBox.Show("Все несохраненные данные будут потеряны. Хотите продолжить?", "Предупреждение",
                              MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            return false;
                        }
                        else
                        {
                            CloseProjectCmd(); // если пользователь подтвердил, то выполняет сброс проекта
                            goto default;
                        }
                    }
                case ConfiguratorMode.Debug:
                    {
                        if (MessageBox.Show("Будет остановлена отладка и закрыт проект. Хотите продолжить?", "Предупреждение",
                              MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            return false;
                        }
                        else
                        {
                            // Stops polling and releases the debug device, the project and the link
                            // before returning; the async CloseProjectCmd would end only after its
                            // await, and then close the project opened next.
                            DisconnectCmd();
                            goto default;
                        }
                    }
                case ConfiguratorMode.OnlineAccess:
                    {
                        if (MessageBox.Show("Будет произведено отключение от устройства. Хотите продолжить?", "Предупреждение",
                              MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            return false;
                        }
                        else
                        {
                            // Waits for any running read to finish before the device is disposed.
                            DisconnectCmd();
                            goto default;
                        }
                    }
                default:
                    SetStartPageMode();
                    break;
            }
            return true;
        }

        /// <summary>
        /// Команда предлагает пользователю ввести параметры проекта и 
        /// если проект успешно создан (нажата кнопка Создать),
        /// устанавливает режим Design
        /// </summary>
        public void CreateNewProjectCmd()
        {
            // ask about saving project

            if (!AskContinue())
                return;

            NewProjectViewModel vm = new NewProjectViewModel();
            IWindowManager manager = ShellBootstrapper.Container.GetInstance<IWindowManager>();

            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.Title = "Создать новый проект";
            settings.Width = 700;
            settings.Height = 500;
            settings.ResizeMode = ResizeMode.NoResize;

            if (manager.ShowDialog(vm, null, settings) != true)
                return;

            Project = vm.Project;
            // Saved right away so the project has a file path before SetDesignMode adds it to the
            // recent files.
            Project.Save();
            SetDesignMode();
        }


        /// <summary>
        /// Сохраняет текущий проект
        /// </summary>
        public void SaveProjectCmd()
        {
            try
            {
                // Save errors are only logged, so callers such as StartDebugging go on even if
                // saving failed.
                if (Project == null) return;
                Project.Save();
            }
            catch (Exception ex)
            {
                Logger?.Error(ex, "Произошла ошибка при сохранении проекта");
            }
        }

        /// <summary>
        /// Предлагает пользователю выбрать файл проекта, загружает его,
        /// устанавливает режим Design
        /// </summary>
        public void OpenProjectCmd()
        {
            if (!AskContinue()) return; // продолжать?

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Cfg project files (*" + ProjectBaseViewModel.ProjectFileExtension
                + ")| *" + ProjectBaseViewModel.ProjectFileExtension;

            if (dlg.ShowDialog() == true)
            {
                OpenProject(dlg.FileName);
            }
        }

        void OpenProject(string path)
        {
            try
            {
                Project = ProjectBaseViewModel.Load(path);

                SetDesignMode();
            }
            catch (Exception ex)
            {
                Logger?.Error(ex, "Произошла ошибка при открытии проекта");
            }
        }

        /// <summary>
        /// Предлагает пользователю подключится к устройству и если подключение успешно, 
        /// уточняет необходимость сбросить проект/подключение и
        /// загружает проект в устройстве, устанавливает режим Design
        /// </summary>
        public void OpenProjectFromPLCCmd()
        {
            if (!AskContinue()) return;

            OpenProjectFromPLCViewModel vm = new OpenProjectFromPLCViewModel(
                ShellBootstrapper.Container.GetInstance<IConnection>());

            IWindowManager manager = ShellBootstrapper.Container.GetInstance<IWindowManager>();

            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.Title = "Открыть проект на ПЛК";
            settings.ResizeMode = ResizeMode.NoResize;

            if (manager.ShowDialog(vm, null, settings) != true)
                return;

            IsWaiting = true;
            WaitingMessage = "Подключение к устройству";
            Logger.Info("Подключение к устройству");
            try
            {
                // A null result is turned into an exception so failure follows the same logging
                // path as a thrown error.
                Project = ProjectBaseViewModel.LoadFromPlcS(Connection);
                if (Project == null)
                    throw new Exception("Не удалось подключиться к устройству");
                SetDesignMode();
                string message = "Устройство подключено";
                WaitingMessage = message; Logger.Info(message);
            }
            catch (Exception ex)
            {
                string message = "Не удалось подключиться к устройству";
                WaitingMessage = message; Logger.Info(ex, message);
            }
            finally
            {
                IsWaiting = false;
                WaitingMessage = "";
            }
        }

        /// <summary>
        /// Закрывает открытый проект
        /// </summary>
        public async void CloseProjectCmd()
        {
            // Debug polling and the device session must be stopped before the project they belong
            // to is disposed.
            if (Mode == ConfiguratorMode.Debug)
                await StopDebugging();
            SetStartPageMode();
        }

        /// <summary>
        /// Выводит сообщение о новой строке в поле Output.
        /// Любой поток может запросить вывод данных на вкладку Output
        /// </summary>
        /// <param name="text">Текст который будет выведен</param>
        public void WriteToOutput(string text)
        {
            ThrowIf.Argument.IsNull(text, "text");

            // Invoke is synchronous, so the caller's text is appended in call order even when it
            // comes from different threads.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                // The whole string is rebuilt on every call, so appending costs grow with the
                // total output size until the panel is cleared.
                StringBuilder sb = new StringBuilder(OutputText);
                sb.Append(text);
                sb.Append('\n');
                OutputText = sb.ToString();
            }));
        }

        Task<bool> ReadData()
        {
            // Runs the blocking device read on a thread-pool thread so the UI stays responsive
            // while polling; isReading is cleared there, so WaitDoneReadData on the UI thread sees
            // the read end without the continuation that needs the dispatcher.
            return Task<bool>.Factory.StartNew(() => { try { return Device.ReadData(); } finally { isReading = false; } });
        }

        /// <summary>
        /// Метод для получения выделенного в данный момент элемента проекта.
        /// </summary>
        /// <param name="item">Элемент проекта</param>
        public void SetSelectedItem(object item)
        {
            ExplorerSelectedItem = item as IExplorerItem;
        }


        /// <summary>
        /// Запускает загрузку конфигурации из устройства в проект
        /// </summary>        
        public void UploadConfigFromDeviceCmd()
        {
            IsWaiting = true;
            WaitingMessage = "Получение конфигурации из устройства";          
            try
            {
                if ( ! Device.ReadConfigFromDevice(Connection))
                    throw new Exception("Не удалось получить конфигурацию из устройства");

                string message = "Конфигурация получена";
                WaitingMessage = message; Logger.Info(message);
            }
            catch (Exception ex)
            {
                string message = "Не удалось получить конфигурацию из устройства";
                WaitingMessage = message; Logger.Info(ex, message);

                // A failed read ends the online session completely instead of leaving a half-read
                // device connected.
                DisconnectCmd();
            }
            finally
            {
                IsWaiting = false;
                WaitingMessage = "";
            }

        }

        /// <summary>
        /// Управляет доступностью команды ЗагрузитьКонфигурациюВУстройство
        /// </summary>
        public bool CanDownloadConfigToDeviceCmd
        {
            get { return Mode == ConfiguratorMode.OnlineAccess; }
        }

        /// <summary>
        /// Запускает загрузку конфигурации в устройство с сохранением во флеш память
        /// </summary>        
        public async Task<bool> DownloadConfigToDeviceCmd()
        {
            // Checked here as well as by CanDownloadConfigToDeviceCmd, because the method is also
            // callable directly.
            if (Mode != ConfiguratorMode.OnlineAccess)
                return false;

            IsWaiting = true;
            WaitingMessage = "Отправка конфигурации на устройство";
            Logger.Info("Отправка конфигурации на устройство");

            bool result = false;

            try
            {
                // сохраняет конфигурацию во флеш память устройства
                result = await WriteConfigToDevice();
            }
            catch (Exception ex)
            {
                // await rethrows the write's own exception, not an AggregateException.
                Logger.Info(ex, "Ошибка отправки конфигурации на устройство");
            }
            finally
            {
                IsWaiting = false;
                WaitingMessage = "";
            }
            return result;

        }

        Task<bool> WriteConfigToDevice()
        {
            return Task<bool>.Factory.StartNew(() => { return Device.WriteConfigToDevice(Connection); });
        }

        Task<bool> DownloadConfigToDevice(IConnection connection, string path)
        {
            return Task<bool>.Factory.StartNew(() => { return Device.WriteConfigToDevice(path); });
        }

        /// <summary>
        /// Запускает генерацию кода по подготовленным данным проекта
        /// </summary>
        public void Build()
        {
            if (Device is IProjectableDevice device)
            {
                device.Build();
            }
        }

        /// <summary>
        /// Управляет доступнойстью команды СборкаПрограмм
        /// </summary>
        public bool CanBuild
        {
            get { return Device is IProjectableDevice; }
        }

        /// <summary>
        /// Очищает окно журнала событий
        /// </summary>
        public void ClearLogCmd()
        {
            LogCollection.Clear();
        }

        /// <summary>
        /// Очищает окно вывода данных
        /// </summary>
        public void ClearOutputCmd()
        {
            OutputText = "";
        }

        /// <summary>
        /// Открывает окно с информацией о Конфигураторе
        /// </summary>
        public void ShowAboutViewCmd()
        {
            AboutViewModel vm = new AboutViewModel();
            IWindowManager manager = ShellBootstrapper.Container.GetInstance<IWindowManager>();

            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.Title = "О DALMEMEX Configurator";
            settings.ResizeMode = ResizeMode.NoResize;

            manager.ShowDialog(vm, null, settings);
        }

        /// <summary>
        /// Закрывает рабочую среду и приложение
        /// </summary>
        public void CloseAppCmd()
        {
            Application.Current.Shutdown();
        }

        public void ShowOptionsViewCmd()
        {
            OptionsViewModel vm = new OptionsViewModel();
            IWindowManager manager = ShellBootstrapper.Container.GetInstance<IWindowManager>();

            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.Title = "Параметры";
            settings.ResizeMode = ResizeMode.NoResize;

            manager.ShowDialog(vm, null, settings);
        }

        public void RemoveExplorerItem(IExplorerItem item)
        {
            if (ExplorerItemRemovedEvent != null)
                ExplorerItemRemovedEvent(this, new ExplorerItemRemovedEventArgs(item));
        }

        /// <summary>
        /// Управляет доступностью команды НачатьОтладку
        /// </summary>
        public bool CanStartDebugging
        {
            get { return Mode == ConfiguratorMode.Design; }
        }

        /// <summary>
        /// Управляет доступностью команды ОстановитьОтладку
        /// </summary>
        public bool CanStopDebugging
        {
            get { return Mode == ConfiguratorMode.Debug; }
        }

        bool ShowConnectionView(string caption)
        {
            ConnectionViewModel vm = new ConnectionViewModel(
                ShellBootstrapper.Container.GetInstance<IConnection>());

            IWindowManager manager = ShellBootstrapper.Container.GetInstance<IWindowManager>();

            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.Title = caption;
            settings.ResizeMode = ResizeMode.NoResize;

            return manager.ShowDialog(vm, null, settings) == true;
        }

        /// <summary>
        /// Запускает режим отладка
        /// </summary>
        public async Task StartDebugging()
        {
            SaveProjectCmd();

            if (!ShowConnectionView("Начать отладку"))
            {
                Logger.Info("Не удалось подключиться к устройству");
                return;
            }

            try
            {
                // The device is taken from the project only after Debug completes, and polling
                // starts before the mode switch, so the first ticks run while Mode is still
                // Design.
                await Project.Debug(Connection);
                Device = Project.Device;

                readErrorCount = 0;
                StartReadData();                
            }
            catch (Exception ex)
            {
                Logger.Info(ex, "Не удалось подключиться к устройству");
                return;
            }

            Logger.Info("Устройство подключено");
            // Reached only on success: the catch returns early and leaves the mode unchanged.
            Mode = ConfiguratorMode.Debug;
        }

        /// <summary>
        /// Останавливает режим отладка
        /// </summary>
        public async Task StopDebugging()
        {
            // Polling must be stopped before the debug session is ended on the connection.
            WaitDoneReadData();
            await Project.StopDebug(Connection);
            Mode = ConfiguratorMode.Design;
        }

        void SetOnlineAccessMode()
        {
            // The device must also be an explorer folder to be shown in the tree; otherwise the
            // connection is dropped and the start page is shown.
            if (Device == null || !(Device is IExplorerFolder))
            {
                MessageBox.Show("Не удалось подключиться к устройству");
                SetStartPageMode();
                return;
            }
            ExplorerItems.Add(Device as IExplorerFolder);

            Title = "Прямое подключение к " + Device.Name + " - " + windowTitle;

            Mode = ConfiguratorMode.OnlineAccess;
        }

        /// <summary>
        /// Запускает сессию общения с устройством, показывает диалоговое окно 
        /// ввода параметров сессии (последовательный порт и пр.)
        /// </summary>
        public void OnlineAccessCmd()
        {
            // показать диалоговое окно подключения
            if (!ShowConnectionView("Подключение к устройству"))
            {
                Logger.Info("Не удалось подключиться к устройству");
                return;
            }

            WaitingMessage = "Подключение к устройству";
            IsWaiting = true;

            try
            {
                Device = ConnectToDevice(Connection.DeviceType);
                SetOnlineAccessMode();
                Logger.Info("Устройство подключено");
            }
            catch (Exception ex)
            {
                Logger.Info(ex, "Не удалось подключиться к устройству");
            }
            finally
            {
                IsWaiting = false;
                WaitingMessage = "";
            }
        }

        IDevice ConnectToDevice(DeviceType type)
        {
            try
            {
                IDevice dev = DeviceViewModelFactory.Create(type);

                if (dev.Connect(Connection))
                {
                    // Polling begins before Device is assigned; until the caller stores the
                    // result, ReadDataAsync sees Device as null and skips the read.
                    readErrorCount = 0;
                    StartReadData();
                    return dev;
                }
                // A false return from Connect is turned into an exception, so the caller handles a
                // refusal and an error the same way.
                throw new DeviceNotAvailableException();
            }
            catch (Exception)
            {                
                throw;
            }
        }

        /// <summary>
        /// Разрывает соединение с устройством, 
        /// устанавливает режим StartPage
        /// </summary>
        public void DisconnectCmd()
        {
            WaitDoneReadData();
            SetStartPageMode();
            // Also releases the ZBus port, which SetStartPageMode leaves open.
            Connection.Disconnect();
        }

        void StartReadData()
        {
            // A new session polls again; a read of the stopped one that ends later does not.
            needStoppingReadData = false;
            readDataTimer.Start();
        }

        void StopReadData()
        {
            readDataTimer.Stop();
        }

        async void ReadDataAsync()
        {
            // The timer is stopped while a read is in flight so ticks never overlap; a new tick is
            // only scheduled after this read finishes, so reads start at least 500 ms apart rather
            // than every 500 ms.
            StopReadData();
            // isReading is polled by WaitDoneReadData; it must be cleared before any early exit
            // below, otherwise the stop routine spins for its full 3000 ms timeout.
            isReading = true;

            if (Device != null)
            {
                try
                {
                    if (!await ReadData())
                        readErrorCount++;
                    else
                        readErrorCount = 0;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    // Any exception counts as immediate loss of the link: 4 is the first value
                    // above the limit of 3 checked below.
                    readErrorCount = 4; // сразу закрыть
                }
            }
            isReading = false;
            // Four failed reads in a row end the session; one successful read resets the count to
            // zero, so a pattern like fail, fail, ok, fail never triggers it.
            if (readErrorCount > 3)
            {
                // In Debug mode the project stays open and the mode returns to Design; in other
                // modes the device is dropped and the start page is shown.
                if (Mode == ConfiguratorMode.Debug)
                {
                    await StopDebugging();
                }
                else
                {
                    DisconnectCmd();
                }
                // сообщить пользователю
                string message = "Соединение с устройством потеряно";
                Logger.Info(message);
                MessageBox.Show(message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // WaitDoneReadData sets this flag until the next session starts, so a read that
            // finishes after a stop request does not restart the timer.
            if (!needStoppingReadData)
                StartReadData();
        }

        void ReadDataTimer_Tick(object sender, EventArgs e)
        {
            ReadDataAsync();
        }

        void WaitDoneReadData()
        {
            // Busy-waits on the UI thread, for at most 3 seconds, until the device read on the pool
            // thread has ended.
            var timeout = TimeSpan.FromMilliseconds(3000);  // таймаут
            StopReadData();
            // Set after stopping the timer and before waiting, so a read already in progress sees
            // it and does not restart polling; StartReadData clears it for the next session.
            needStoppingReadData = true;
            var chrono = Stopwatch.StartNew();
            do
            {
            } while (isReading && chrono.Elapsed < timeout);
            return;
        }

        /// <summary>
        /// Открывает окно выбора расширенного режима
        /// </summary>
        public void ShowAdvancedModeOn()
        {
            // The command toggles: when advanced mode is on, it just switches it off without
            // showing the dialog.
            if (AdvancedMode)
            {
                AdvancedMode = false;
                return;
            }

            AdvancedModeViewModel vm = new AdvancedModeViewModel();
            IWindowManager manager = ShellBootstrapper.Container.GetInstance<IWindowManager>();

            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.Title = "Расширенный режим";
            settings.ResizeMode = ResizeMode.NoResize;
            settings.SizeToContent = SizeToContent.WidthAndHeight;
            settings.ShowInTaskbar = false;
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            bool? value = manager.ShowDialog(vm, null, settings);
            // A closed dialog without a result counts as declining advanced mode.
            if (value == null)
            {
                AdvancedMode = false;
                return;
            }

            AdvancedMode = value.Value;

            // Raised again because Set does not notify when the value is unchanged, so the binding
            // resyncs with the dialog result.
            NotifyOfPropertyChange("AdvancedMode");
        }

        static readonly Dictionary<ConfiguratorMode, string> configuratorModeDict
            = new Dictionary<ConfiguratorMode, string>
            {
                { ConfiguratorMode.StartPage, "StartPage" },
                { ConfiguratorMode.Design, "Design" },
                { ConfiguratorMode.OnlineAccess, "OnlineAccess" },
                { ConfiguratorMode.Debug, "Debug" }
            };

        private string title = "";
        private bool advancedMode;
        private volatile bool isReading;
        private bool needStoppingReadData = false;
        private ConfiguratorMode mode = ConfiguratorMode.StartPage;
        private IExplorerItem explorerSelectedItem;
        private bool isWaiting;
        private string waitingMessage = "";

        private IProject project = null;
        private IDevice device = null;
        /// <summary>
        /// Not reset when the mode changes, so failures from one session carry over to the next.
        /// </summary>
        int readErrorCount; // имеет значение только для текущего режима

        private RelayCommand recentFileChooseCmd;

        public RelayCommand RecentFileChooseCmd
        {
            get
            {
                // Created lazily on first access and reused on later calls, so all bindings share
                // one command instance.
                if (recentFileChooseCmd == null)
                    recentFileChooseCmd = new RelayCommand(RecentFileChooseCmdExecute);
                return recentFileChooseCmd;
            }
            private set => recentFileChooseCmd = value;
        }

        protected void RecentFileChooseCmdExecute(object parameter)
        {
            // Only a string path from the recent-files menu is accepted; any other command
            // parameter is ignored.
            if (!(parameter is string))
                return;

            string path = parameter as string;
            // A stale recent entry whose file is gone is ignored before the user is asked to drop
            // the current work.
            if (!File.Exists(path))
                return;
            // Asked only after the file check, so a missing file never closes the current project.
            if (!AskContinue()) return; // продолжать?

            OpenProject(path);
        }
    }
}
