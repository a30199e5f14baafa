namespace Privivio.IO
{
	/// <summary>
	/// Number of a miniversion of a file inside a transaction; 0 is the committed view.
	/// </summary>
	public enum FileMiniVersionID : ushort
	{
		/// <summary>The transaction's own view, with its changes.</summary>
		Latest = 0xFFFF,
	}
}
