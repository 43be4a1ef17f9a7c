/*
 * Chooses how each flyout menu entry is drawn: OnSelectTemplate reads the entry's FlyoutItemType
 * and returns one of the three templates assigned through its properties.
 */
using WeltaTix.Models;

namespace WeltaTix.Views.Templates.FlyoutMenu;

public class FlyoutOutTemplateSelector : DataTemplateSelector
{
    public DataTemplate MainMenuItemTemplate { get; set; }
    public DataTemplate HeaderMenuItemTemplate { get; set; }
    public DataTemplate ServiceStatusMenuItemTemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        switch((item as FlyoutItemModel).FlyoutItemType)
        {
            case FlyoutItemTypes.MainMenu:
                return MainMenuItemTemplate;
            case FlyoutItemTypes.Header:
                return HeaderMenuItemTemplate;
            case FlyoutItemTypes.ServiceStatus:
                return ServiceStatusMenuItemTemplate;
            // Any other item type falls back to the main menu template, so an unlisted type still
            // gets drawn.
            default:
                return MainMenuItemTemplate;
        }
    }
}
