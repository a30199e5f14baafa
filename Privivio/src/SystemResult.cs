namespace Privivio
{
	/// <summary>
	/// Win32 error codes that the libraries test for.
	/// </summary>
	public enum SystemResult
	{
		ERROR_SUCCESS = 0,
		OperationCompleted = 0,
		FileNotFound = 2,
		NoMoreFiles = 18,
		MoreDataAvailable = 234,
	}
}
