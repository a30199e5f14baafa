using System;
using System.Collections.Generic;

namespace Privivio
{
	/// <summary>
	/// Orders text so that runs of digits compare by numeric value and other runs compare
	/// case-insensitively, e.g. "file9" before "file10".
	/// </summary>
	public sealed class NaturalStringComparer : IComparer<string>
	{
		public Int32 Compare(String a, String b)
		{
			// An empty string sorts before any non-empty one; null input is not handled and throws
			// on Length.
			if (a.Length == 0 || b.Length == 0)
			{
				return a.Length - b.Length;
			}

			Int32 startA = 0;
			Int32 startB = 0;

			// Is the next token a digit? Prime the pump with the opposite answer so the loop will begin.
			Boolean digitA = false == Char.IsDigit(a, 0);
			Boolean digitB = false == Char.IsDigit(b, 0);

			while (true)
			{
				// Scan to the end of the current token.
				Int32 endA = startA;
				Int32 endB = startB;

				if (startA == a.Length && startB == b.Length)
				{
					// Nothing left to compare.
					return 0;
				}

				// Each pass takes one maximal run of digits or non-digits; the flags flip after
				// every run so the two strings stay in step.
				while (endA < a.Length && (Char.IsDigit(a, endA) == digitA))
				{
					endA++;
				}

				while (endB < b.Length && (Char.IsDigit(b, endB) == digitB))
				{
					endB++;
				}

				// We now have two tokens. But what type are they; Alpha or number?
				if (digitA != digitB)
				{
					// Only reached when one token is numeric and the other is not; a letter sorts
					// after a digit run, anything else before it.
					if (Char.IsLetter(a, startA))
					{
						// Letters always sort after numbers
						return 1;
					}

					return -1;
				}

				Int32 lenA = endA - startA;
				Int32 lenB = endB - startB;

				if (digitA)
				{
					// Count the number of prefix 0s in each token(and make sure we're not at the end of the string).
					while (startA < endA && a[startA] == '0')
					{
						startA++;
						lenA--;
					}

					while (startB < endB && b[startB] == '0')
					{
						startB++;
						lenB--;
					}

					// With zeros stripped, a longer digit run is the larger number, e.g. "100"
					// beats "99"; equal lengths compare digit by digit.
					if (lenA == lenB)
					{
						// Strings are the same length.
						Int32 result = String.Compare(a, startA, b, startB, Math.Min(lenA, lenB), StringComparison.OrdinalIgnoreCase);

						if (0 != result)
						{
							// Strings aren't the same.
							return result;
						}

						if (lenA != lenB)
						{
							// String lengths aren't the same.
							return lenA - lenB;
						}
					}
					else
					{
						// Strings are NOT the same length.
						return lenA - lenB;
					}
				}
				else
				{
					// It's not a number, so try an ordinal comparison.
					Int32 result = String.Compare(a, startA, b, startB, Math.Min(lenA, lenB), StringComparison.OrdinalIgnoreCase);

					if (0 != result)
					{
						return result;
					}

					if (lenA != lenB)
					{
						return lenA - lenB;
					}
				}

				// Yes, so Re-prime the pump.
				startA = endA;
				startB = endB;
				digitA = !digitA;
				digitB = !digitB;
			}
		}
	}
}
