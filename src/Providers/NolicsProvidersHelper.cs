using System.Data.SqlClient;
using System;
using System.Text.RegularExpressions;

namespace Telerik.Cms.Engine.Data.Providers
{
	/// <summary>
	/// Helper for escaping single quotes in provider SQL text.
	/// </summary>
	public class NolicsProvidersHelper
	{
		public NolicsProvidersHelper()
		{
			
		}

		/// <summary>
		/// Matches a quote with one character on each side. The left character cannot be a quote,
		/// N, comma or pipe, and the right one cannot be a quote, comma or pipe.
		/// </summary>
		public static Regex singleQuotesRegex = new Regex( "[^'|N|,]'[^'|,]" );

		public static string ReplaceSingleQuotes(Match m)
		{
			// Doubles each single quote in the matched text.
			return m.ToString().Replace( "\'", "\'\'" );
		}
	}
}
