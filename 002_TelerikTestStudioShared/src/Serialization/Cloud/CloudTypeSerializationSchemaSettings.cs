/*
 * Holds what cloud storage requests need to serialize and query documents: a caller-supplied
 * delegate that produces Json.NET serializer settings, and a member-token table. The delegate is
 * passed in once at construction, and the token table is static, so every instance shares it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Telerik.TestStudio.Interfaces.Serialization;

namespace Telerik.TestStudio.Shared.Serialization.Cloud
{
	public class CloudTypeSerializationSchemaSettings : ISerializationSchemaSettings
	{
		// Time-related overriden properties...
		private readonly JsonSerializerSettingsDelegate _getSerializerSettings;

		// Member injection property...
		private static readonly Dictionary<string, string> _memberInjectionTokens;
		/// <summary>
		/// The table is filled once per process, before any instance exists, so it holds the single
		/// "Data" to "__value" entry from the start.
		/// </summary>
		static CloudTypeSerializationSchemaSettings()
		{
			const string HGROOT_DOC_TYPE = "Data";
			const string HGROOT_VALUE_STORE = "__value";
			_memberInjectionTokens = new Dictionary<string, string>(1);
			_memberInjectionTokens[HGROOT_DOC_TYPE] = HGROOT_VALUE_STORE;
		}

		public CloudTypeSerializationSchemaSettings(JsonSerializerSettingsDelegate getSerializerSettings)
		{
			_getSerializerSettings = getSerializerSettings;
		}

		// Members are automapped into the query using the following token mapping table...
		public Dictionary<string, string> MemberInjectionTokens
		{
			// Each caller gets the same static dictionary instance, so any change made through
			// this property affects every instance.
			get { return _memberInjectionTokens; }
		}

		/// <summary>
		/// The delegate is exposed as a plain Delegate, so a caller must cast it back to
		/// JsonSerializerSettingsDelegate before invoking it.
		/// </summary>
		public Delegate SerializerSettings
		{
			get { return _getSerializerSettings; }
		}
	}
}
