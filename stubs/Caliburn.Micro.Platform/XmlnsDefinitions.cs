// Stands in for the XAML namespace mapping of Caliburn.Micro's WPF platform part (not served):
// xmlns:cal="http://www.caliburnproject.org" resolves to the Caliburn.Micro namespace of this assembly.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
