namespace Privivio.Text
{
	/// <summary>
	/// Word gender.
	/// </summary>
	/// <status experimental="true"/>
	public enum WordGender
	{
		/// <summary>
		/// Мужской род.
		/// </summary>
		Masculine = 0,

		/// <summary>
		/// Женский род.
		/// </summary>
		Feminine = 1,

		/// <summary>
		/// Средний род.
		/// </summary>
		Neuter = 2,
	}
}
