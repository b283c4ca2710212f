using System;
using System.Collections.Generic;

namespace Telerik.TestStudio.Interfaces.Serialization
{
    public interface ISerializationSchemaSettings
    {
        /// <summary>
        /// Member names replaced by storage names when a query is built.
        /// </summary>
        Dictionary<string, string> MemberInjectionTokens { get; }

        Delegate SerializerSettings { get; }
    }
}
