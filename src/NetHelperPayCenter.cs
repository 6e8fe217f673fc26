/*
 * Sends signed requests to the payment center and blocks until the reply is read. Post puts the
 * form in the body, and GET appends it as a query string. The callback gets the body with 0 on a
 * success status or the HTTP status otherwise. If sending fails, it gets the exception message
 * with -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

public class NetHelperPayCenter : MonoSingleton<NetHelperPayCenter> {
    private static readonly HttpClient client = new HttpClient();

    public void Post(string url, Dictionary<string, string> args, Action<string, int> complete, bool handleMsg) {
        Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = SignedForm(args) }, complete);
    }

    public void GET(string url, Dictionary<string, string> args, Action<string, int> complete, bool handleMsg) {
        Send(new HttpRequestMessage(HttpMethod.Get, url + "?" + SignedForm(args).ReadAsStringAsync().Result), complete);
    }

    //加上app_key, nonce, timestamp和签名
    private static FormUrlEncodedContent SignedForm(Dictionary<string, string> args) {
        // The copy leaves the caller's dictionary unchanged. A caller key equal to one of the
        // three added keys throws, because the initializer's Add rejects duplicates.
        Dictionary<string, string> signed = new Dictionary<string, string>(args)
        {
          {"app_key", PayCenter.GetPayCenterAppKey()},
          {"nonce", PayCenter.RandomNonce()},
          {"timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()},
        };
        // Added last because the signature covers every other field, including the three just
        // added.
        signed.Add("sign", PayCenter.CalcSignature(signed));
        return new FormUrlEncodedContent(signed);
    }

    private static void Send(HttpRequestMessage request, Action<string, int> complete) {
        string text;
        int code;
        try {
            HttpResponseMessage response = client.Send(request);
            text = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
            code = response.IsSuccessStatusCode ? 0 : (int)response.StatusCode;
        } catch (Exception e) {
            text = e.Message;
            code = -1;
        }
        complete(text, code);
    }
}
