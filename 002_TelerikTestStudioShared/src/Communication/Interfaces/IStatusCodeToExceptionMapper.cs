using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Telerik.TestStudio.Shared.Communication.Interfaces
{
	public interface IStatusCodeToExceptionMapper
	{
		/// <summary>
		/// The exception that the response's status code stands for, or null when it stands for none.
		/// </summary>
		Task<Exception> GetExceptionFromResponse( HttpResponseMessage response );
	}
}
