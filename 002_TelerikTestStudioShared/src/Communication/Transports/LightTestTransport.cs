using System;
using Telerik.TestStudio.Interfaces.Storage;
using System.Collections.Generic;

namespace Telerik.TestStudio.Shared.Communication.Transports
{
	/// <summary>
	/// Transports the most common values of a test to the execution manager. Does not include all values so that there is not
	/// as much serialization overhead 
	/// </summary>
	public class LightTestTransport : IDataTransport
    {
        /// <summary>
        /// Field names requested to keep the payload small; Id must stay listed since the Id getter
        /// parses it.
        /// </summary>
        public static readonly string[] MinimalFields = 
		{
			"Id", "Name", "Owner", "Path", "Priority", "CustomProperty1", "CustomProperty2", "CustomProperty3"
		};

		public Guid Id
        {
            // Guid.Parse throws when Id is absent, because Property then returns an empty string.
            get { return Guid.Parse( Property( "Id" ) ); }
            // Assignments are ignored; Id is always derived from __value.
            set { return; }
        }

		public Guid ProjectId{ get; set; }

		public Dictionary<string, string> __value { get; set;}

        public string Property( string propertyName )
        {
			string property;
            // Missing dictionary or key gives an empty string, never null.
            if ( __value != null && __value.Count > 0 && __value.TryGetValue( propertyName, out property ) )
            {
                return property;
            }
            return string.Empty;
        }
    }

	public class ProjectNameTransport : IDataTransport
	{
		public Guid Id { get; set; }
		public Dictionary<string, string> __value { get; set; }

		public string Name
		{
			get
			{
				string val;
				// Same fallback as LightTestTransport: absent name yields an empty string.
				return ( ( __value != null ) && ( __value.Count > 0 ) && ( __value.TryGetValue( "Name", out val ) ) )
					? val : "";
			}
		}
	}
}
