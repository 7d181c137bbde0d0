using System;
using System.Threading;
using UnityEngine;

[System.Serializable]
public class upload
{

    private Thread threadConnect;
    private string upload_url;
    private string content_url;

    public upload(string url , string content)
    {
        // Construction defers to UploadSetup, so both entry points share one setup path.
        UploadSetup(url, content);
    }

    public void UploadSetup(string url , string content)
    {

    }

    private void UploadingNow()
    {

    }
}
