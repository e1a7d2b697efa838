using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace Telerik.Cms.Engine.Data.Providers
{
	/// <summary>
	/// Helper for escaping single quotes in provider SQL text, and for the values of IN lists.
	/// </summary>
	public class NolicsProvidersHelper
	{
		public NolicsProvidersHelper()
		{
			
		}

		/// <summary>
		/// Matches a quote that is not part of a doubled pair and has no comma or pipe beside it. Only
		/// the quote itself is matched, so quotes one character apart are each matched.
		/// </summary>
		public static Regex singleQuotesRegex = new Regex( "(?<![',|])'(?![',|])" );

		public static string ReplaceSingleQuotes(Match m)
		{
			// Doubles each single quote in the matched text.
			return m.ToString().Replace( "\'", "\'\'" );
		}

		/// <summary>
		/// A list of quoted items as the provider writes IN values, quotes inside an item doubled:
		/// 'a','it''s'.
		/// </summary>
		private static Regex quotedListRegex = new Regex( @"^\s*'(?:[^']|'')*'(?:\s*,\s*'(?:[^']|'')*')*\s*$" );
		private static Regex quotedItemRegex = new Regex( "'((?:[^']|'')*)'" );

		/// <summary>
		/// Adds the values of an IN list to the command as parameters and returns their markers,
		/// comma-separated. A quoted list gives one parameter for each item, its quotes undoubled;
		/// any other value is one parameter as it is.
		/// </summary>
		public static string AddInParameters(IDbCommand command, object value, string marker)
		{
			List<object> items = new List<object>();
			if (value is string && quotedListRegex.IsMatch((string)value))
			{
				foreach (Match m in quotedItemRegex.Matches((string)value))
					items.Add(m.Groups[1].Value.Replace("''", "'"));
			}
			else
			{
				items.Add(value);
			}

			List<string> markers = new List<string>();
			foreach (object item in items)
			{
				IDbDataParameter param = command.CreateParameter();
				param.ParameterName = "in" + command.Parameters.Count;
				param.Value = item;
				command.Parameters.Add(param);
				markers.Add(marker + param.ParameterName);
			}
			return string.Join(",", markers.ToArray());
		}
	}
}
