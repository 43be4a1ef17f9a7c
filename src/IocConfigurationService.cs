/*
 * Gives the app's built service provider to the toolkit's default Ioc container during startup.
 */
using CommunityToolkit.Mvvm.DependencyInjection;

namespace WeltaTix;

class IocConfigurationService : IMauiInitializeService
{
    public void Initialize(IServiceProvider services)
    {
        Ioc.Default.ConfigureServices(services);
    }
}
