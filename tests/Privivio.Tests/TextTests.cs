/*
 * Checks culture-aware casing, the ordering of NaturalStringComparer and the typed length
 * properties of Range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Privivio.Text;
using Xunit;

namespace Privivio.Tests
{
	public class TextTests
	{
		[Fact]
		public void WordCaseFollowsTheCulture()
		{
			CultureInfo turkish = CultureInfo.GetCultureInfo("tr-TR");
			Assert.Equal("İSTANBUL", WordCase.ToUpper("istanbul", turkish));
			Assert.Equal("ısparta", WordCase.ToLower("ISPARTA", turkish));
			Assert.Equal("Hello Wide World", WordCase.ToTitle("hello wide world", CultureInfo.InvariantCulture));
			Assert.Throws<ArgumentNullException>(() => WordCase.ToTitle("x", null));
		}

		[Fact]
		public void NaturalStringComparerOrdersNumbersByValue()
		{
			List<string> names = new List<string> { "file10", "File9", "file009b", "file", "", "2x", "x2" };
			names.Sort(new NaturalStringComparer());
			// Digit runs compare by value and letters ignore case, so "File9" comes before
			// "file10". The empty string sorts first.
			Assert.Equal(new[] { "", "2x", "file", "File9", "file009b", "file10", "x2" }, names);
			Assert.Equal(0, new NaturalStringComparer().Compare("a01", "A1"));
		}

		[Fact]
		public void RangeLengthsNeedTheirOwnType()
		{
			Assert.Equal(7, new Range<int>(3, 10).Length);
			// Length is end minus start and can be negative.
			Assert.Equal(-7, new Range<int>(10, 3).Length);
			Assert.Equal(5000000000L, new Range<long>(0, 5000000000L).LongLength);
			Assert.Equal(2.5f, new Range<float>(1.5f, 4f).SingleLength);
			Assert.Equal(0.25, new Range<double>(0.5, 0.75).DoubleLength);
			// Each numeric type has its own length property; Length on a long range throws.
			Assert.Throws<InvalidCastException>(() => new Range<long>(1, 2).Length);
		}
	}
}
