namespace Privivio
{
	/// <summary>
	/// COM result codes (HRESULT); a negative value is a failure.
	/// </summary>
	public enum ComResult
	{
	}
}
