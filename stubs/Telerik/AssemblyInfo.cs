// Stand-in for Telerik UI for WPF (the XAML namespace http://schemas.telerik.com/2008/xaml/presentation): maps the
// telerik: prefix the XAML uses onto the CLR namespace of the stand-in controls.
using System.Windows.Markup;

// Every type and attached property the XAML names with telerik: (the Rad* controls, WizardPage,
// GridViewDataColumn, RadContextMenu.ContextMenu, StyleManager.Theme) lives in Telerik.Windows.Controls.
[assembly: XmlnsPrefix("http://schemas.telerik.com/2008/xaml/presentation", "telerik")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
