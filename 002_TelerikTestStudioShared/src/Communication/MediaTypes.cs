namespace Telerik.TestStudio.Shared.Communication
{
	/// <summary>
	/// This class is used to cache commonly used MediaTypes
	/// </summary>
	public static class MediaTypes
	{
		#region MimeTypes
		/// <summary>
		/// Media type for JSON
		/// </summary>
		public static string ApplicationJson
		{
			get
			{
				return "application/json";
			}
		}

		/// <summary>
		/// Media type for XML
		/// </summary>
		public static string ApplicationXml
		{
			get
			{
				return "application/xml";
			}
		}

		/// <summary>
		/// Media type for JSON over text
		/// </summary>
		public static string TextJson
		{
			get
			{
				return "text/json";
			}
		}

		/// <summary>
		/// Media type for XML over text
		/// </summary>
		public static string TextXml
		{
			get
			{
				return "text/xml";
			}
		}

		/// <summary>
		/// Media type for octet streams
		/// </summary>
		public static string ApplicationOctet
		{
			get
			{
				return "application/octet-stream";
			}
		}

		/// <summary>
		/// Media type for url encoded form content
		/// </summary>
		public static string ApplicationUrlEncoded
		{
			// Used as the content type for form posts; the literal must match exactly.
			get
			{
				return "application/x-www-form-urlencoded";
			}
		}
		#endregion
	}
}
