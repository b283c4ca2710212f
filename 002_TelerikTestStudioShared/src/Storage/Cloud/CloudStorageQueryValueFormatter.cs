using System;
using System.Globalization;
using System.Linq.Expressions;

namespace Telerik.TestStudio.Shared.Storage.Cloud
{
	/// <summary>
	/// Turns query values into string constants in the server's format. Values of other types are
	/// left unchanged.
	/// </summary>
	public class CloudStorageQueryValueFormatter
	{
		// The ISO8601 DateTime pattern used for queries...
		// Example Output: 2008-10-31T17:04:32.000Z
		private const string ISO8601 = "yyyy-MM-ddTHH:mm:ss.fffZ";

		public ConstantExpression FormatValueAsConstant(object value)
		{
			// The value must not be null.
			Type valueType = value.GetType();
			if (valueType.Equals(typeof(DateTime)))
			{
				// A local time is turned into universal time first, since the pattern ends in Z.
				DateTime dateTime = (DateTime)value;
				string odataDateTime = (dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime).ToString(ISO8601, CultureInfo.InvariantCulture);
				return Expression.Constant(odataDateTime, odataDateTime.GetType());
			}
			if (valueType.Equals(typeof(Guid)))
			{
				var guid = ((Guid)value).ToString("D", CultureInfo.InvariantCulture);
				return Expression.Constant(guid, guid.GetType());
			}
			else if (valueType.Equals(typeof(string)))
			{
				var s = value as string;
				// Backslashes are kept as they are: the query builder JSON-escapes every string
				// value, captured or literal, once.
				return Expression.Constant(s, s.GetType());
			}

			return Expression.Constant(value);
		}
	}
}
