/*
 * Sends a string as an HTTP POST body on a background thread started at construction, logging the
 * status code or the failure message.
 */
using System;
using System.Threading;
using UnityEngine;

[System.Serializable]
public class upload
{

    private Thread threadConnect;
    private string upload_url;
    private string upload_content;

    public upload(string url , string content)
    {
        UploadSetup(url, content);
    }

    public void UploadSetup(string url , string content)
    {
        upload_url = url;
        upload_content = content;
        threadConnect = new Thread(UploadingNow);
        // Background threads don't keep the process alive, so exit can cut an upload short.
        threadConnect.IsBackground = true;
        threadConnect.Start();
    }

    private void UploadingNow()
    {
        try
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                // Result blocks only this worker thread; null content is posted as an empty body.
                var answer = client.PostAsync(upload_url, new System.Net.Http.StringContent(upload_content ?? string.Empty)).Result;
                Debug.Log("Upload: " + (int)answer.StatusCode);
            }
        }
        catch (Exception e)
        {
            Debug.Log("Upload failed: " + e.Message);
        }
    }
}
