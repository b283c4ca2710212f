namespace Telerik.TestStudio.Shared.Communication.Exceptions.Enums
{
	/// <summary>
	/// Status codes of the services' own errors, outside the codes that HTTP defines.
	/// </summary>
	public enum HttpCustomStatusCode
	{
		SourceControlNotReachable = 550
	}
}
