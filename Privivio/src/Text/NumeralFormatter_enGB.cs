namespace Privivio.Text
{
	/// <summary>Provides U.K. specific implementation for <see cref="Privivio.Text.NumeralFormatter"/>.</summary>
	internal sealed class NumeralFormatter_enGB : NumeralFormatter_en
	{
		/// <summary>Creates a new instance of the numeral formatter.</summary>
		public NumeralFormatter_enGB() : base(2057, "", " thousand", " million", " billion") {}
	}
}
