/*
 * Opens a web view and checks each loaded address. An address containing helperSub shows the
 * helper content. An address containing any monitor substring closes the view and queries the
 * charge.
 */
using System;
using System.Linq;

public static class WDUtils {
    //打开网页; 地址含monitor之一时关闭并查询订单
    public static void ShowWebView(string monitor, string url, string helperSub, string helperContent) {
        // Monitors are joined by "===", so "a===b" gives ["a", "b"].
        string[] monitors = monitor.Split(new[] { "===" }, StringSplitOptions.None);
        WebView webView = new WebView();
        webView.OnPageLoaded = (address) => {
            if (!string.IsNullOrEmpty(helperSub) && address.Contains(helperSub)) {
                webView.ShowContent(helperContent);
            }
            if (monitors.Any(address.Contains)) {
                webView.Close();
                PayCenter.QueryWebChargeInfo();
            }
        };
        webView.Load(url);
    }
}
