namespace Privivio.Text
{
	/// <summary>
	/// Type of the numeral.
	/// </summary>
	public enum NumeralType
	{
		/// <summary>
		/// Explicit values keep stored or cast numbers meaningful if members are reordered.
		/// </summary>
		Cardinal = 0,
		Ordinal = 1,
	}
}
