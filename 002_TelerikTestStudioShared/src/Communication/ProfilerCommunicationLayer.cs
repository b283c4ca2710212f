/*
 * Points the shared base communication layer at the profiler process's address. It declares no
 * endpoints of its own.
 */
using System;
using System.Net.Http;
using Telerik.TestStudio.Interfaces.Serialization;
using Telerik.TestStudio.Shared.Communication.Interfaces;

namespace Telerik.TestStudio.Shared.Communication
{
	/// <summary>
	/// Predefined endpoints and handling for the Profiler process
	/// </summary>
	public class ProfilerCommunicationLayer : BaseCommunicationLayer, IProfilerCommunicationLayer
	{
		/// <summary>
		/// Hands all four dependencies unchanged to the base constructor.
		/// </summary>
		public ProfilerCommunicationLayer( Uri profilerUri,
										  ISerializerService serializer,
										  HttpClient httpClient,
										  IStatusCodeToExceptionMapper exceptionMapper )
			: base( profilerUri, serializer, httpClient, exceptionMapper ) { }
	}

}
