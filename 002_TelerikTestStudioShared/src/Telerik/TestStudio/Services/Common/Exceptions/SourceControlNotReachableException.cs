/*
 * Service exception reporting an unreachable source control server and carrying its URI. The URI
 * round-trips through HttpError under the "Unreachable Uri" key, which ErrorDictionary writes and
 * the HttpError constructor reads back.
 */
using System;
using System.Web.Http;
using Telerik.TestStudio.Shared.Communication.Exceptions;
using Telerik.TestStudio.Shared.Communication.Exceptions.Enums;

namespace Telerik.TestStudio.Services.Common.Exceptions
{
    public class SourceControlNotReachableException : ServiceExecutionException
    {
        public SourceControlNotReachableException()
        {
        }

        public SourceControlNotReachableException(Uri sourceControlUri)
        {
            SourceControlServerUri = sourceControlUri;
        }

        public SourceControlNotReachableException(HttpError httpError)
        {
            // This throws if the key is absent, if its value is null, or if the value is not an
            // absolute URI string.
            SourceControlServerUri = new Uri(httpError["Unreachable Uri"].ToString());
        }

        public Uri SourceControlServerUri { get; set; }
        public override HttpCustomStatusCode StatusCode => HttpCustomStatusCode.SourceControlNotReachable;
        /// <summary>
        /// After the parameterless constructor the URI is null, so the message ends right after the
        /// colon.
        /// </summary>
        public override string Message => "Unable to reach source control server at: " + SourceControlServerUri;

        public override HttpError ErrorDictionary
        {
            get
            {
                // The second argument includes exception detail; the URI entry is then added so
                // the HttpError constructor can rebuild it.
                var errorInfo = new HttpError(this, true);
                errorInfo.Add("Unreachable Uri", SourceControlServerUri);
                return errorInfo;
            }
        }
    }
}
