using Caliburn.Micro;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Dalmemex.Configurator.Core;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Workspace;
using Dalmemex.Common.Wpf;
using System.Collections.ObjectModel;

namespace Dalmemex.Configurator.Common
{
    
    /// <summary>
    /// Specialized PropertyChangedBase
    /// </summary>
    public abstract class CfgViewModelBase : Screen, IDataErrorInfo, IValidationExceptionHandler, IDisposable, IExplorerFolder, IExplorerItem
    {
        /// <summary>
        /// Current ViewModel
        /// </summary>
        private CfgViewModelBase viewModel = null;
        /// <summary>
        /// List of properties getters
        /// </summary>
        Dictionary<string, Func<CfgViewModelBase, object>> propertyGetters;
        /// <summary>
        /// Validation attributes of each validated property
        /// </summary>
        Dictionary<string, ValidationAttribute[]> validators;
        /// <summary>
        /// Supportive field for exceptions count
        /// </summary>
        private int validationExceptionCount = 0;

        /// <summary>
        /// Get validated/valid properties count
        /// </summary>
        public int ValidPropertiesCount
        {
            // Counts properties whose attributes all pass, then subtracts the exception count
            // reported by the view. Example: 5 validated properties, 4 passing, 1 exception gives
            // 3. The result can go below zero when exceptions outnumber passing properties.
            get 
            {
                // Validated properties count
                int propertyCount = validators.Where(validator => validator.Value.All(attribute => attribute.
                    IsValid(propertyGetters[validator.Key].Invoke(this))))
                    .Count();
                // Except those wich have validation exception on them
                return propertyCount - validationExceptionCount;
            }
        }

        /// <summary>
        /// Get all properties with validation count
        /// </summary>
        public int TotalPropertiesWithValidationCount
        {
            get { return validators.Count(); }
        }

        /// <summary>
        /// Get View
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override object GetView(object context = null)
        {
            // Returning null leaves view location to the framework's conventions, which can use
            // View, ModeView and ContextPanelView.
            return null;
        }

        /// <summary>
        /// Current work mode View
        /// </summary>
        public string ModeView
        {
            get { return modeView; }
            set { Set(ref modeView, value); }
        }

        /// <summary>
        /// Associated ViewModel
        /// </summary>
        public CfgViewModelBase ViewModel
        {
            get
            {
                return viewModel;
            }

            protected set
            {
                Set(ref viewModel, value);
            }
        }

        /// <summary>
        /// Gets the error message for the property with the given name.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public string this[string propertyName]
        {
            get
            {
                if (propertyGetters.ContainsKey(propertyName))
                {

                    // Reads the live value through reflection on every call, so bindings always
                    // see the current state.
                    var propertyValue = propertyGetters[propertyName].Invoke(this);

                    // Collects every failing attribute, not just the first, so a property with two
                    // broken rules shows both messages on separate lines.
                    var errors = validators[propertyName]
                        .Where(v => !v.IsValid(propertyValue))
                        .Select(v => v.FormatErrorMessage(propertyName))
                        .ToArray();

                    return string.Join(Environment.NewLine, errors);
                }
                // Properties without validation attributes always report no error.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets an error message indicating what is wrong with this object.
        /// </summary>
        /// <returns></returns>
        public string Error
        {
            get 
            {
                // Walks every validated property and every attribute, joining all failures into
                // one text; empty when everything passes.
                var errorMessages =
                    (from validator in validators
                     from attribute in validator.Value
                     where !attribute.IsValid(this.propertyGetters[validator.Key].Invoke(this))
                     select attribute.FormatErrorMessage(validator.Key));

                return string.Join(Environment.NewLine, errorMessages.ToArray());
            }
        }

        /// <summary>
        /// Get validation attributes
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        private ValidationAttribute[] GetValidations(PropertyInfo property)
        {
            // The inherit flag also picks up attributes declared on overridden base properties.
            return (ValidationAttribute[])property.GetCustomAttributes(typeof(ValidationAttribute), true);
        }

        /// <summary>
        /// Return property value getter
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        private Func<CfgViewModelBase, object> GetValueGetter(PropertyInfo property)
        {
            // Late-bound getter: the property value is read when the delegate is invoked, not
            // captured here.
            return viewmodel => property.GetValue(viewmodel, null);
        }

        /// <summary>
        /// Current mode view name
        /// </summary>
        protected Dictionary<int, string> modeViewsDict = new Dictionary<int, string>()
        {
            { (int)ConfiguratorMode.OnlineAccess, "Config"},
            { (int)ConfiguratorMode.Design, "Design"},
            { (int)ConfiguratorMode.Debug, "Debugging"}
        };
        private string modeView = string.Empty;


        /// <summary>
        /// Receive exceptions count
        /// </summary>
        /// <param name="count"></param>
        public void ValidationExceptionsChanged(int count)
        {
            // Update validation exceptions count
            this.validationExceptionCount = count;
            // Raising the notification lets bindings on the count refresh even though no validated
            // property changed.
            NotifyOfPropertyChange("ValidPropertiesCount");
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches from the static shell and aggregator; without this they keep a
                // reference to this instance and keep calling its handlers.
                eventAggregator.Unsubscribe(this);
                shell.ConfiguratorModeChangedEvent -= Shell_ConfiguratorModeChangedEvent;
                shell.AdvancedModeChangedEvent -= Shell_AdvancedModeChangedEvent;
            }
        }
       
        #endregion

        /// <summary>
        /// Explorer item name (defulat equals class name)
        /// </summary>
        private string name = "ViewModelBase";

        /// <summary>
        /// XmlNode create instance
        /// </summary>
        /// <param name="document"></param>
        /// <param name="name"></param>
        /// <param name="innerText"></param>
        /// <returns></returns>
        protected XmlNode CreateXmlNode(XmlDocument document, string name, object innerText)
        {
            XmlElement element = document.CreateElement(name);
            // A null value becomes an empty element instead of throwing on ToString.
            element.InnerText = innerText == null ? "" : innerText.ToString();
            return element;
        }

        /// <summary>
        /// Child explorer items
        /// </summary>
        public ObservableCollection<IExplorerItem> ChildItems { get; private set; } = new ObservableCollection<IExplorerItem>();
        /// <summary>
        /// Context menu items
        /// </summary>
        public List<ContextMenuViewModel> ConMenuCmdList { get; set; } = new List<ContextMenuViewModel>();
        public string Name 
        {
            get { return name; }
            set {Set(ref name, value);}
        }

        private bool isSelected = false;
        public bool IsSelected
        {
            get { return isSelected; }
            set { Set(ref isSelected, value); }
        }

        private bool isExpanded = false;
        public bool IsExpanded
        {
            get { return isExpanded; }
            set { Set(ref isExpanded, value); }
        }

        /// <summary>
        /// View of content (overwrite view with content ahead of displaying)
        /// </summary>
        private string view = "Content";
        /// <summary>
        /// View of content (overwrite view with content ahead of displaying)
        /// </summary>
        public string View
        {
            get { return view; }
            set { Set(ref view, value); }
        }
        /// <summary>
        /// ContextPanelView will be used in ContextPanelViewModel ("ContextPanel" Default)
        /// </summary>
        private string contextPanelView = "ContextPanel";
        /// <summary>
        /// ContextPanelView will be used in ContextPanelViewModel ("ContextPanel" Default)
        /// </summary>
        public string ContextPanelView
        {
            get { return contextPanelView; }
            set { Set(ref contextPanelView, value); }
        }

        /// <summary>
        /// Configurator work mode changed handler
        /// </summary>
        /// <param name="mode"></param>
        protected virtual void ConfiguratorModeChangedHandler(ConfiguratorMode mode)
        {
            if (mode == ConfiguratorMode.Design)
            {
                // Each branch looks up its view name by mode; a mode outside these three leaves
                // ModeView unchanged.
                ModeView = modeViewsDict[(int)ConfiguratorMode.Design];
            }
            else if (mode == ConfiguratorMode.Debug)
            {
                ModeView = modeViewsDict[(int)ConfiguratorMode.Debug];
            }
            else if (mode == ConfiguratorMode.OnlineAccess)
            {
                ModeView = modeViewsDict[(int)ConfiguratorMode.OnlineAccess];
            }

        }

        private void Shell_ConfiguratorModeChangedEvent(object sender, ConfiguratorModeChangedEventArgs e)
        {
            ConfiguratorModeChangedHandler(e.Mode);
        }

        /// <summary>
        /// Static fields, so both are resolved once from the container when the type is first used,
        /// and every instance shares them.
        /// </summary>
        protected static IWorkspace shell = ShellBootstrapper.Container.GetInstance<IWorkspace>();
        protected static IEventAggregator eventAggregator = ShellBootstrapper.Container.GetInstance<IEventAggregator>();

        /// <summary>
        /// Constructor
        /// </summary>
        public CfgViewModelBase()
        {
            // Subscribe to shell events
            eventAggregator.Subscribe(this);

            // Points ViewModel at this instance by default; subclasses may replace it through the
            // protected setter.
            ViewModel = this;

            // Built once per instance from the runtime type, so properties a subclass declares are
            // included; only properties carrying at least one ValidationAttribute (inherited ones
            // too) get an entry.
            validators = GetType().GetProperties()
                .Where(p => GetValidations(p).Length != 0)
                .ToDictionary(p => p.Name, p => GetValidations(p));

            // Same key set as validators, so every lookup by a validators key finds a getter; the
            // indexer relies on this when it checks only propertyGetters.
            propertyGetters = GetType().GetProperties()
                .Where(p => GetValidations(p).Length != 0)
                .ToDictionary(p => p.Name, p => GetValueGetter(p));

            shell.ConfiguratorModeChangedEvent += Shell_ConfiguratorModeChangedEvent;
            // Applies the current shell mode at once, because the event fires only on later
            // changes. This runs from the base constructor, before subclass constructors, so an
            // override sees subclass fields still unset.
            this.ConfiguratorModeChangedHandler(shell.Mode);
            shell.AdvancedModeChangedEvent += Shell_AdvancedModeChangedEvent;
            // Same as above for advanced mode: initial state first, then later changes arrive
            // through the event.
            this.AdvancedModeChangedHandler(shell.AdvancedMode);
        }

        private void Shell_AdvancedModeChangedEvent(object sender, AdvancedModeChangedEventArgs e)
        {
            AdvancedModeChangedHandler(e.Mode);            
        }

        protected virtual void AdvancedModeChangedHandler(bool mode)
        {
                      
        }

    }

}
