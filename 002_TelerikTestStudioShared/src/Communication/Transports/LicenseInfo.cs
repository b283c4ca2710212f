/*
 * Licence state as the execution manager reports it.
 */
namespace Telerik.TestStudio.Shared.Communication.Transports
{
	public class LicenseInfo
	{
		public bool IsLicensed { get; set; }
	}
}
