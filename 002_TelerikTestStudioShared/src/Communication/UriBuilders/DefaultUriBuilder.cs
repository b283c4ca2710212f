using System;
using System.Collections.Generic;
using Telerik.TestStudio.Shared.Communication.UriBuilders.Interfaces;

namespace Telerik.TestStudio.Shared.Communication.UriBuilders
{
	/// <summary>
	/// A default uri builder that returns no digested uri
	/// </summary>
	public class DefaultUriBuilder : INetworkableUriBuilder
	{
		public IEnumerable<Uri> Transform( Uri modelPath )
		{
			// Yields the input unchanged as a single candidate.
			yield return modelPath;
		}
	}
}
