namespace WeltaTix.Views.Templates.JourneyPlanner;
public partial class JourneyTemplate : global::Microsoft.Maui.Controls.ContentView
{
string label;
public string Label
{
get => label; 
set
{
label = value;
OnPropertyChanged();
}
}
string dataValue;
public string Value
{
get => dataValue; 
set
{
dataValue = value;
OnPropertyChanged();
}
}
System.Windows.Input.ICommand command;
public System.Windows.Input.ICommand Command
{
get => command; 
set
{
command = value;
OnPropertyChanged();
}
}
public JourneyTemplate()
{
InitializeComponent();
}
public static readonly global::Microsoft.Maui.Controls.BindableProperty ValueProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("Value", typeof(string), typeof(JourneyTemplate), "", global::Microsoft.Maui.Controls.BindingMode.OneWay); 

public static readonly global::Microsoft.Maui.Controls.BindableProperty CommandProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("Command", typeof(global::System.Windows.Input.ICommand), typeof(JourneyTemplate), default(global::System.Windows.Input.ICommand), global::Microsoft.Maui.Controls.BindingMode.OneWay);
}
