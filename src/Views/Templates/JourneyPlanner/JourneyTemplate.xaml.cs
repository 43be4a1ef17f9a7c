/*
 * Defines a reusable MAUI view with three bindable properties, a label text, a value text and a
 * command, which a parent page can bind. Each CLR property just reads or writes its static
 * BindableProperty, so bindings and direct assignments share one stored value.
 */
namespace WeltaTix.Views.Templates.JourneyPlanner;
public partial class JourneyTemplate : global::Microsoft.Maui.Controls.ContentView
{
public string Label
{
get => (string)GetValue(LabelProperty);
set => SetValue(LabelProperty, value);
}
public string Value
{
get => (string)GetValue(ValueProperty);
set => SetValue(ValueProperty, value);
}
public System.Windows.Input.ICommand Command
{
get => (System.Windows.Input.ICommand)GetValue(CommandProperty);
set => SetValue(CommandProperty, value);
}
public JourneyTemplate()
{
// Loads the paired markup; its named elements exist only after this call.
InitializeComponent();
}
/// <summary>
/// Defaults to an empty string, so an unbound label holds no null; OneWay sends changes from the
/// binding source into this view only.
/// </summary>
public static readonly global::Microsoft.Maui.Controls.BindableProperty LabelProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("Label", typeof(string), typeof(JourneyTemplate), "", global::Microsoft.Maui.Controls.BindingMode.OneWay);

public static readonly global::Microsoft.Maui.Controls.BindableProperty ValueProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("Value", typeof(string), typeof(JourneyTemplate), "", global::Microsoft.Maui.Controls.BindingMode.OneWay); 

/// <summary>
/// Defaults to null, so whatever invokes Command must handle no command being bound.
/// </summary>
public static readonly global::Microsoft.Maui.Controls.BindableProperty CommandProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("Command", typeof(global::System.Windows.Input.ICommand), typeof(JourneyTemplate), default(global::System.Windows.Input.ICommand), global::Microsoft.Maui.Controls.BindingMode.OneWay);
}
