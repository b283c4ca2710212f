using System;
using System.Web.Http;
using Telerik.TestStudio.Shared.Communication.Exceptions.Enums;

namespace Telerik.TestStudio.Shared.Communication.Exceptions
{
	/// <summary>
	/// An error that a service reports with its own status code; the body of that response is the
	/// exception's error dictionary, from which the client builds the exception again.
	/// </summary>
	public abstract class ServiceExecutionException : Exception
	{
		public abstract HttpCustomStatusCode StatusCode { get; }

		public abstract HttpError ErrorDictionary { get; }
	}
}
