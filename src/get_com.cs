using UnityEngine;

/// <summary>
/// One GET at a time: get_response is 0 while pending, 200 when done, -1 when it failed; get_content is
/// the body, "" until done or on failure.
/// </summary>
public class get_com
{
	WWW request;

	public void SetURL(string url)
	{
		request = new WWW(url);
	}

	public int get_response
	{
		get
		{
			if (request == null || !request.isDone) return 0;
			return string.IsNullOrEmpty(request.error) ? 200 : -1;
		}
	}

	public string get_content
	{
		get
		{
			if (get_response != 200) return string.Empty;
			return request.text ?? string.Empty;
		}
	}
}
