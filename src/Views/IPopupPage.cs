/*
 * Pages that implement this expose a settable parameter dictionary with string keys.
 */
namespace WeltaTix.Views;

public interface IPopupPage
{
	IDictionary<string, object> Parameters { get; set; }
}
