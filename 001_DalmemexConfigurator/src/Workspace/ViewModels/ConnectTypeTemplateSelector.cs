/*
 * Chooses which of five WPF data templates displays a ConnectionType value: the hosting control
 * sets the five template properties, and SelectTemplate maps each enum value to its matching
 * property.
 */
using Dalmemex.Common;
using System.Windows;
using System.Windows.Controls;

namespace Dalmemex.Configurator.Workspace.ViewModels
{
  class ConnectTypeTemplateSelector : DataTemplateSelector
  {
    public DataTemplate ConnectTypeZBus { get; set; }
    public DataTemplate ConnectTypeS7 { get; set; }
    public DataTemplate ConnectTypeToModule { get; set; }
    public DataTemplate ConnectTypeToHostOverCOM { get; set; }
    public DataTemplate ConnectTypeToHostOverUDP { get; set; }


    public override DataTemplate SelectTemplate (object item, DependencyObject container)
    {

      // Anything that is not a ConnectionType, including null, gets no template, and so does an
      // enum value not listed in the switch, through the default branch.
      if (item == null || !(item is ConnectionType))
      {
        return null;
      }
      switch ((ConnectionType)item)
      {
        case ConnectionType.ZBUS:
          return this.ConnectTypeZBus;
        case ConnectionType.S7:
          return this.ConnectTypeS7;
        case ConnectionType.MODULE:
          return this.ConnectTypeToModule;
        case ConnectionType.HOST_COM:
          return this.ConnectTypeToHostOverCOM;
        case ConnectionType.HOST_UDP:
          return this.ConnectTypeToHostOverUDP;
        default:
          return null;
      }
    }
  }
}
