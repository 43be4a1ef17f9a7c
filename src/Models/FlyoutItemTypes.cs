/*
 * Kinds of flyout item: main menu entries, headers and service status.
 */
namespace WeltaTix.Models;

public enum FlyoutItemTypes
{
	MainMenu,
	Header,
	ServiceStatus
}
