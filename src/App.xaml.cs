/*
 * Sets the main page to the AppShell resolved from the dependency container and keeps the created
 * window in a static property.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using WeltaTix.Services;

namespace WeltaTix;

public partial class App : Application
{
	public App()
	{
		InitializeComponent();

		MainPage = Ioc.Default.GetService<AppShell>();
	}

	/// <summary>
	/// Null until the framework calls CreateWindow.
	/// </summary>
	public static Window? Window { get; private set; }
	
	protected override Window CreateWindow(IActivationState? activationState)
	{
		var window = base.CreateWindow(activationState);
		Window = window;
		return window;
	}
}
