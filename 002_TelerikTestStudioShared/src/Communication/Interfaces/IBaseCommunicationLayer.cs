using System;
using System.Threading.Tasks;
using Telerik.TestStudio.Shared.Communication.Transports;

namespace Telerik.TestStudio.Shared.Communication.Interfaces
{
	/// <summary>
	/// What every remote service offers: version, ping, its log, and being stopped.
	/// </summary>
	public interface IBaseCommunicationLayer
	{
		Uri Uri { get; }

		Task<ServiceVersion> GetVersion();
		Task<string> Ping();
		Task<bool> Kill();
		bool ValidateUri( Uri uri, out string error );

		Task<bool> LogEnabled();
		Task<long?> LogSize();
		Task ClearLog();
		Task EnableLog();
		Task DisableLog();
		Task<string> GetShadowCopiedLogFileName();
	}
}
