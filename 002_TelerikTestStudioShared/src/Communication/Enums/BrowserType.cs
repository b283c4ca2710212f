/*
 * Browsers a run can target; their values count up from zero in this order.
 */
namespace Telerik.TestStudio.Shared.Communication.Enums
{
	public enum BrowserType
	{
		InternetExplorer,
		Firefox,
		Chrome,
		Safari,
		Edge
	}
}
