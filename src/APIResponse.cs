using System.Collections;

/// <summary>
/// Reply handed to an APIManager.SendRequest callback. Error is empty on success, else the server's
/// code or "HTTP Error". Dict is the reply object (empty when no reply arrived).
/// </summary>
public class APIResponse
{
	public string Error = string.Empty;
	public IDictionary Dict;
	public object Data;
	public object Context;
	public object Request;

	public bool IsResponseSuccess()
	{
		return string.IsNullOrEmpty(Error);
	}
}
