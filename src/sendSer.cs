using System.Collections;
using UnityEngine;

/// <summary>
/// POSTs one form field to the server and logs the answer.
/// </summary>
public class sendSer
{
	string url;
	WWWForm form;

	public void Build(string url, string field, string data)
	{
		this.url = url;
		form = new WWWForm();
		form.AddField(field, data);
	}

	public IEnumerator StartConnection()
	{
		WWW www = new WWW(url, form);
		yield return www;
		if (string.IsNullOrEmpty(www.error))
		{
			Debug.Log("[SERVER]: " + www.text);
		}
		else
		{
			Debug.Log("[SERVER ERROR]: " + www.error);
		}
	}
}
