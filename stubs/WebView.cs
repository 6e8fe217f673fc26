// Stand-in for the native in-app web view: no rendering. Loading a URL fetches it over HTTP,
// following redirects, and tells OnPageLoaded the address it landed on.
using System;
using System.Net.Http;
using UnityEngine;

public class WebView {
    private static readonly HttpClient client = new HttpClient();

    // the last content shown, where a test can read it
    public static string ShownContent;

    public Action<string> OnPageLoaded;

    public void Load(string url) {
        HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Get, url));
        string address = response.RequestMessage.RequestUri.ToString();
        Debug.Log("WebView loaded " + address);
        if (OnPageLoaded != null) OnPageLoaded(address);
    }

    public void ShowContent(string content) {
        ShownContent = content;
        Debug.Log("WebView shows: " + content);
    }

    public void Close() {
        Debug.Log("WebView closed");
    }
}
