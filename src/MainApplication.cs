/*
 * The Android application class, which builds the MAUI app through MauiProgram; the runtime uses
 * its handle constructor.
 */
using Android.App;
using Android.Content.Res;
using Android.Runtime;

using Microsoft.Maui;
using Microsoft.Maui.Hosting;

namespace WeltaTix;

[Application]
public class MainApplication : MauiApplication
{
	public MainApplication(IntPtr handle, JniHandleOwnership ownership)
		: base(handle, ownership)
	{
	}

	protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
