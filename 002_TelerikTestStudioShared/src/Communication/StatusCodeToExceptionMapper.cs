/*
 * Turns HTTP error responses into typed exceptions. The constructor indexes sample exceptions by
 * numeric status code. GetExceptionFromResponse looks up the response's code, reads its body as an
 * HttpError and builds a new exception of the matching type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Telerik.TestStudio.Shared.Communication.Exceptions;
using Telerik.TestStudio.Shared.Communication.Interfaces;

namespace Telerik.TestStudio.Shared.Communication
{
	public class StatusCodeToExceptionMapper : IStatusCodeToExceptionMapper
	{
		private readonly IDictionary<int, Type> _knownExceptionTypes;

		public StatusCodeToExceptionMapper( IEnumerable<ServiceExecutionException> knownExceptions )
		{
			// ToDictionary throws ArgumentException if two known exceptions share a status code.
			_knownExceptionTypes = knownExceptions.ToDictionary( exception => (int)exception.StatusCode, exception => exception.GetType() );
		}

		public async Task<Exception> GetExceptionFromResponse( HttpResponseMessage response )
		{
            int statusCode = (int)( response.StatusCode );
            
			Type typeToHydrate;
			if ( _knownExceptionTypes.TryGetValue( statusCode, out typeToHydrate ) )
			{
				HttpError httpError = null;
				if ( response.Content != null )
				{
					httpError = await response.Content.ReadAsAsync<HttpError>();
				}
				// Each mapped type needs a public constructor taking an HttpError. When the
				// response has no content, null is passed to it.
				return Activator.CreateInstance( typeToHydrate, httpError ) as Exception;
			}
			// Unmapped status codes yield null, so the caller decides what to do.
			return null;
		}
	}
}
