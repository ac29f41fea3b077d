/*
 * DotLiquid filter helpers. Oestring applies a .NET format string to any value, and Oedate formats
 * dates that pass IsValidSqlDateTime, defaulting to "dd MMM yyyy".
 */
using System.IO.Compression;
using DotLiquid;
using TorroZo.Common.Customers;
using TorroZo.Common.Messaging;

namespace TorroZo.Core.Messaging.TemplateHelpers;

public class FormatFilter
{
	public static string Oestring(object input, string format)
	{
		if (input != null)
		{
			if (format.IsNotNullOrEmpty())
			{
				// Format "N2" builds "{0:N2}", so 3.5 prints as 3.50.
				return String.Format("{0:" + format + "}", input);
			}
			return input.ToString();
		}
		return null;
	}

	public static string Oedate(Context context, DateTime dateTime, string format = null)
	{
		if (dateTime.IsValidSqlDateTime())
		{
			if (format.IsNullOrEmpty())
			{
				return dateTime.ToString("dd MMM yyyy");
			}
			else
			{
				return dateTime.ToString(format);
			}
		}
		return null;
	}
}
