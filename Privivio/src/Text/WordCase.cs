using System;
using System.Globalization;

namespace Privivio.Text
{
	/// <summary>Provides functions which determine and apply the adequate case mode for senetence words.</summary>
	public static class WordCase
	{
		/// <summary>Converts a string to its lower case.</summary>
		/// <param name="value">The string to convert to its lower case.</param>
		/// <returns>A copy of the value string converted to lowercase.</returns>
		public static string ToLower(string value)
		{
			// Uses the current thread culture, so results can differ between machines, for example
			// Turkish dotted and dotless i.
			return WordCase.ToLower(value, CultureInfo.CurrentCulture);
		}


		/// <summary>Converts a string to its lower case.</summary>
		/// <param name="value">The string to convert to its lower case.</param>
		/// <param name="cultureInfo">Language and regional requirements to be met.</param>
		/// <returns>A copy of the value string converted to lowercase.</returns>
		public static string ToLower(string value, CultureInfo cultureInfo)
		{
			// A null culture throws here, before any conversion is attempted.
			if (cultureInfo == null)
			{
				throw new ArgumentNullException("cultureInfo");
			}

			return cultureInfo.TextInfo.ToLower(value);
		}


		/// <summary>Converts a string to its upper case.</summary>
		/// <param name="value">The string to convert to its upper case.</param>
		/// <returns>A copy of the value string converted to uppercase.</returns>
		public static string ToUpper(string value)
		{
			// Uses the current culture; pass CultureInfo.InvariantCulture to get the same result
			// everywhere.
			return WordCase.ToUpper(value, CultureInfo.CurrentCulture);
		}


		/// <summary>Converts a string to its upper case.</summary>
		/// <param name="value">The string to convert to its upper case.</param>
		/// <param name="cultureInfo">Language and regional requirements to be met.</param>
		/// <returns>A copy of the value string converted to uppercase.</returns>
		public static string ToUpper(string value, CultureInfo cultureInfo)
		{
			// A null culture is rejected; the value itself is passed on unchecked.
			if (cultureInfo == null)
			{
				throw new ArgumentNullException("cultureInfo");
			}

			return cultureInfo.TextInfo.ToUpper(value);
		}


		/// <summary>Converts a string to its title case.</summary>
		/// <param name="value">The string to convert to its title case.</param>
		/// <returns>A copy of the value string converted to title case.</returns>
		public static string ToTitle(string value)
		{
			// Title casing follows the current culture's rules.
			return WordCase.ToTitle(value, CultureInfo.CurrentCulture);
		}


		/// <summary>Converts a string to its title case.</summary>
		/// <param name="value">The string to convert to its title case.</param>
		/// <param name="cultureInfo">Language and regional requirements to be met.</param>
		/// <returns>A copy of the value string converted to title case.</returns>
		public static string ToTitle(string value, CultureInfo cultureInfo)
		{
			if (cultureInfo == null)
			{
				throw new ArgumentNullException("cultureInfo");
			}

			// TextInfo.ToTitleCase capitalises the first letter of each word but leaves words
			// already fully upper case unchanged, so "NASA" stays as it is.
			return cultureInfo.TextInfo.ToTitleCase(value);
		}
	}
}
