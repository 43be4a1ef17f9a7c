/*
 * Chooses a flyout template from each item's runtime type: MenuItem, ServiceStatusMenuItem and
 * HeaderMenuItem each get their own template property. Any other item gets null.
 */
using WeltaTix.Model;

namespace WeltaTix.Views.Templates.FlyoutMenu;

public class FlyoutOutTemplateSelector : DataTemplateSelector
{
    public DataTemplate MainMenuItemTemplate { get; set; }
    public DataTemplate HeaderMenuItemTemplate { get; set; }

    public DataTemplate ServiceStatusMenuItemTemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        // The checks run in this order, so an item matching several of them gets the first match.
        if (item is MenuItem)
        {
            return MainMenuItemTemplate;
        }
        else if (item is ServiceStatusMenuItem)
        {
            return ServiceStatusMenuItemTemplate;
        }

        if (item is HeaderMenuItem)
        {
            return HeaderMenuItemTemplate;
        }
        return null;
    }
}
