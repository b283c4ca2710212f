using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Telerik.TestStudio.Interfaces.Serialization;
using Telerik.TestStudio.Interfaces.Storage;
using Telerik.TestStudio.Interfaces.Storage.Cloud;
using Telerik.TestStudio.Shared.Serialization;

namespace Telerik.TestStudio.Shared.Storage.Cloud
{
	/// <summary>
	/// Sends requests to one repository, all of them sharing a single process-wide cap on
	/// concurrent sends.
	/// </summary>
	public class CloudStorageSession : ICloudStorageSession
	{
		#region Members

		private readonly CloudStorageQueryBuilder _queryBuilder = new CloudStorageQueryBuilder();
		private string _token = string.Empty;

		/// <summary>
		/// Static, so all sessions in the process share 10 slots. A request holds a slot from
		/// before its content is built until its response arrives or the send fails.
		/// </summary>
		private static readonly AsyncSemaphore _maxOpenConnectionsFromProcess;
		/// <summary>
		/// One client for the whole process, so that its connections are reused across requests.
		/// </summary>
		private static readonly HttpClient _client = new HttpClient();
		static CloudStorageSession()
		{
			_maxOpenConnectionsFromProcess = new AsyncSemaphore(10);
		}

		#endregion

		#region Static Properties

		/// <summary>
		/// Counts only callers waiting for a slot. Requests already sending are not included.
		/// </summary>
		public static int PendingOperations
		{
			get
			{
				return _maxOpenConnectionsFromProcess.TasksWaitingForResource;
			}
		}

		#endregion

		#region Constructors
		public CloudStorageSession(Uri repositoryUri)
		{
			RepositoryUri = repositoryUri.ToString();
		}
		#endregion

		#region Properties
		public string RepositoryUri
		{
			get;
			private set;
		}

		public string SessionId
		{
			get
			{
				return _token;
			}
		}

		#endregion

		#region PublicMethods


		/// <summary>
		/// The response is null when the call is cancelled before sending or when sending throws.
		/// The entity's attachment streams are closed after every attempt, so they cannot be sent
		/// again.
		/// </summary>
		public async Task<HttpResponseMessage> GetResponse<T, U>(HttpMethod method, string resourceUri,
			CancellationToken cancelToken, T entity = null, List<string> fieldsList = null, ISerializationSchemaSettings schemaSettings = null,
			Expression<Func<T, bool>> criteria = null)
			where T : class, IStorageDocument<U> where U : class, IDataTransport
		{
			Action<HttpRequestMessage> dataTransportObjectAdderAction = null;

			// Check if data transport object has to be inside a "data envelop"
			if (entity != null)
				dataTransportObjectAdderAction = request => AddEntityDataToRequest<T, U>(request, entity, schemaSettings);

			// Content is built inside the slot, by a callback, and only when an entity is given.
			HttpResponseMessage response = await SendRequestAsync<T, U>(method, resourceUri, cancelToken, 
				dataTransportObjectAdderAction, fieldsList, schemaSettings, criteria);

			// Release all attachments forcing streams to close
			if (entity != null && entity.Attachments != null)
			{
				// This runs only after the send has finished reading the streams as request
				// content.
				foreach (IBinaryStorageDocument attachment in entity.Attachments)
				{
					attachment.StreamData.Close();
				}
			}
			
			return response;
		}

		public async Task<HttpResponseMessage> GetBulkPostResponse<T, U>(HttpMethod method, string resourceUri,
			CancellationToken cancelToken, IEnumerable<T> bulkEntityList = null, List<string> fieldsList = null, ISerializationSchemaSettings schemaSettings = null,
			Expression<Func<T, bool>> criteria = null)
			where T : class, IStorageDocument<U> where U : class, IDataTransport
		{
			// A null list sends no body. An empty list sends an empty JSON array.
			Action<HttpRequestMessage> bulkDataAdderAction = null;

			// All data transport objects are sent together in one request
			if (bulkEntityList != null)
				bulkDataAdderAction = request => AddBulkDataToRequest<T, U>(request, bulkEntityList, schemaSettings);

			return await SendRequestAsync<T, U>(method, resourceUri, cancelToken,
				bulkDataAdderAction, fieldsList, schemaSettings, criteria);
		}

		#endregion

		#region PrivateMethods

		/// <summary>
		/// Exceptions from SendAsync are logged and swallowed, so callers must treat a null
		/// response as a failure.
		/// </summary>
		private async Task<HttpResponseMessage> SendRequestAsync<T, U>(HttpMethod method, string resourceUri, CancellationToken cancelToken, 
			Action<HttpRequestMessage> contentAdderAction, List<string> fieldsList = null, 
			ISerializationSchemaSettings schemaSettings = null, Expression<Func<T, bool>> criteria = null)
			where T : class, IStorageDocument<U>
		{
			try
			{
				await _maxOpenConnectionsFromProcess.WaitOne();

				// Checked after the wait, since waiting for a slot can take a long time. The early
				// return still passes through the finally block and releases the slot.
				if (cancelToken.IsCancellationRequested)
					return null;

				HttpResponseMessage response = null;

				HttpRequestMessage request = new HttpRequestMessage(method, resourceUri);

				// Without a token the request goes out with no Authorization header. The token is
				// used unchanged as the Basic credential.
				if (!string.IsNullOrEmpty(_token))
					request.Headers.Authorization = new AuthenticationHeaderValue(AuthenticationSchemes.Basic.ToString(), _token);

				// Data transport object is created and added to request here...
				// This is done for a POST or PUT
				if (contentAdderAction != null)
					contentAdderAction(request);

				// Add Fields given in GET to request here... if any
				if (fieldsList != null && fieldsList.Count > 0)
					AddFieldsToRequest (request, fieldsList);

				// Add Where criteria given in GET to request here... if any
				if (criteria != null)
					AddCriteriaToRequest (request, criteria, schemaSettings);

				try
				{
					// Send the request
					response = await _client.SendAsync(request, cancelToken);
				}
				catch (Exception ex) //Maybe connection with the server is gone!
				{
					ArtOfTest.Common.TraceInfo.Error.WriteLine("Send to Storage failed: {0}", ex.Message);
					System.Diagnostics.Debugger.Log(1, "SendAsync", ex.Message);
				}   

				return response;
			}
			finally
			{
				// Runs on every path, including the early null return, so no slot is leaked.
				_maxOpenConnectionsFromProcess.Release();
			}

		}

		/// <summary>
		/// The body is either plain JSON or, when there are attachments, multipart/mixed. In the
		/// multipart case the JSON part comes first, followed by one octet-stream part per
		/// attachment.
		/// </summary>
		private void AddEntityDataToRequest<T, U>(HttpRequestMessage request, T entity, ISerializationSchemaSettings schemaSettings)
			where T : class, IStorageDocument<U> where U : IDataTransport
		{
			// Extract datatransport object to be send on the HttpRequestMessage
			TelerikJsonMediaTypeFormatter jsonFormatter = new TelerikJsonMediaTypeFormatter();

			if (schemaSettings != null)
			{
				// Custom serializer settings apply only when the schema exposes a
				// JsonSerializerSettingsDelegate. Otherwise the formatter's own settings are used.
				var delegateSettings = schemaSettings.SerializerSettings as JsonSerializerSettingsDelegate;
				if (delegateSettings != null)
				{
					// Apply custom settings to JSON serializer object before serializing the transport object
					jsonFormatter.SerializerSettings = delegateSettings();
				}
			}

			// This is the only way media content could be mixed with HttpClient... duh!			
			// The transport object does it delegate the work of implementing IBinaryStorageDocument
			// to the end-user... sort of the back-door to having this Telerik implementation...

			ObjectContent<U> content = new ObjectContent<U>(entity.Data, jsonFormatter);
			content.Headers.ContentType = new MediaTypeHeaderValue(Communication.MediaTypes.ApplicationJson);
			content.Headers.ContentType.CharSet = "utf-8";

			// Is there anything extra to send along the other part of a BinaryDataTransport object 
			// using multi-part content media type approach...
			if (entity.Attachments != null && entity.Attachments.Count > 0)
			{
				MultipartContent multipartContent = new MultipartContent("mixed");

				// Add the datatransport object to the content stream...
				multipartContent.Add(content);

				// Add all of the attachments...
				foreach (IBinaryStorageDocument attachment in entity.Attachments)
				{
					string contentDispositionValue = string.Format("attachment; filename=\"{0}\"", attachment.Filename);

					// Streams are read when the request is sent, not here, and GetResponse closes
					// them afterwards.
					StreamContent streamEntry = new StreamContent(attachment.StreamData);
					streamEntry.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
					// NOTE: This was needed to merge content back from Multi-Part message...
					streamEntry.Headers.ContentDisposition = ContentDispositionHeaderValue.Parse(contentDispositionValue);

					multipartContent.Add(streamEntry);
				}

				// Where the content is sent from...
				request.Content = multipartContent;
			}
			else
			{
				// Just set this content on the request for now since there is no attachment stream content
				request.Content = content;
			}			
		}

		private void AddBulkDataToRequest<T, U>(HttpRequestMessage request, IEnumerable<T> bulkEntityList, ISerializationSchemaSettings schemaSettings)
			where T : class, IStorageDocument<U> where U : IDataTransport
		{
			// Extract datatransport object to be send on the HttpRequestMessage
			TelerikJsonMediaTypeFormatter jsonFormatter = new TelerikJsonMediaTypeFormatter();

			if (schemaSettings != null)
			{
				var delegateSettings = schemaSettings.SerializerSettings as JsonSerializerSettingsDelegate;
				if (delegateSettings != null)
				{
					// Apply custom settings to JSON serializer object before serializing the transport object
					jsonFormatter.SerializerSettings = delegateSettings ();
				}
			}

			// Create array of IStorageDocument objects to send to server in just one API call for better performance...
			var dataTransportObjects = bulkEntityList.Select (entity => entity.Data);
			// The projection is lazy, so the entities are enumerated only when the content is
			// serialized during the send.
			ObjectContent<IEnumerable<U>> content = new ObjectContent<IEnumerable<U>> (dataTransportObjects, jsonFormatter);
			content.Headers.ContentType = new MediaTypeHeaderValue (Communication.MediaTypes.ApplicationJson);
			content.Headers.ContentType.CharSet = "utf-8";

			request.Content = content; 
		}

		/// <summary>
		/// The list is joined without spaces. For example, ["Name","Id"] produces the header
		/// "fields: Name,Id".
		/// </summary>
		private void AddFieldsToRequest(HttpRequestMessage request, List<string> fieldsList)
		{
			if (fieldsList != null && fieldsList.Count > 0)
				request.Headers.Add("fields", string.Join(",", fieldsList));
		}

		private void AddCriteriaToRequest<T>(HttpRequestMessage request, Expression<Func<T, bool>> criteria, 
			ISerializationSchemaSettings schemaSettings)
		{
			Dictionary<string, string> memberInjectionTokens = null;

			if (schemaSettings != null) 
			{
				// Without schema settings no member names are replaced in the built query.
				memberInjectionTokens = schemaSettings.MemberInjectionTokens;
			}

			// Parse criteria expression tree into a query string for the server...
			request.Headers.Add("Query", _queryBuilder.BuildQueryFromExpression<T, bool>(criteria, memberInjectionTokens));
		}

		#endregion
	}
}
