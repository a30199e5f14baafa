namespace Privivio.Text
{
	/// <summary>Provides U.S. specific implementation for <see cref="Privivio.Text.NumeralFormatter"/>.</summary>
	internal sealed class NumeralFormatter_enUS : NumeralFormatter_en
	{
		/// <summary>Creates a new instance of the numeral formatter.</summary>
		public NumeralFormatter_enUS() : base(1033, "", " thousand", " million", " billion") {}
	}
}
