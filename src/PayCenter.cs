/*
 * Runs card and PayPal charges against a remote payment-center service and tracks each order until
 * it settles. SendCreditCardRequest and SendPaypalRequest store the caller's callback, take a
 * locally built order id from RequestPayOrderInformation, merge it with the callback URL and
 * caller parameters, POST the result, and hand the parsed JSON to HandlePayCenterResponse. That
 * method stores the service's order number in PayCenterOrderNo, then reports a form step, opens a
 * web view, or starts polling. Polling through QueryChargeInfo shares the static askTimes counter
 * and waits longer before each retry. CalcSignature sorts the parameters, Base64-encodes them and
 * hashes them together with the app secret.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using DG.Tweening;
using UnityEngine.SceneManagement;
using System.Text;
using System.Security.Cryptography;
using System.IO;

public class PayCenter : MonoBehaviour {

    /// <summary>
    /// Holds the callback from the most recent charge request, so QueryWebChargeInfo can report to
    /// it after the player comes back from the web payment page; each new request replaces it.
    /// </summary>
    private static Action<int, string> ChargeCompletCallBack = null;

    public static string GetPayCenterServerAddress() {
        return Environment.GetEnvironmentVariable("PAYCENTER_SERVER_ADDRESS") ?? "https://paymentcenter.payments.example/api/v1/";//线上
    }

    public static string GetPayCenterAppKey() {
        return "YOUR_APP_KEY";//线上
    }

    public static string GetPayCenterAppSecret() {
        return "YOUR_APP_SECRET";//线上
    }

    /// <summary>
    /// The charge callback URL is the server address itself, so the environment variable override
    /// changes both.
    /// </summary>
    public static string GetChargeCallbackUrl() {
        return GetPayCenterServerAddress();
    }

    //计算签名
    public static string CalcSignature(Dictionary<string, string> reqArgs, bool helpCenter = false) {
        // Sorts the pairs with string.CompareTo, which is culture-aware, then copies them into a
        // new dictionary that the loop below enumerates.
        Dictionary<string, string> args = new Dictionary<string, string>();

        if (reqArgs.Count > 0) {

            List<KeyValuePair<string, string>> mapList = new List<KeyValuePair<string, string>>(reqArgs);
            mapList.Sort(delegate (KeyValuePair<string, string> s1, KeyValuePair<string, string> s2) {
                return s1.Key.CompareTo(s2.Key);
            });


            foreach (var entry in mapList) {
                args.Add(entry.Key, entry.Value);
            }
        }

        StringBuilder signString = new StringBuilder();



        // Each pair becomes Base64(key), then Base64(value) only when the value is non-empty, then
        // "&". For example {"b":"x","a":""} gives "YQ==&Yg==eA==&"; the secret is appended to that
        // before hashing.
        foreach (var param in args) {
            signString.Append(EncodeBase64Str(param.Key));

            if (!string.IsNullOrEmpty(param.Value)) {
                signString.Append(EncodeBase64Str(param.Value));
            }

            signString.Append("&");
        }

        string secret = GetPayCenterAppSecret();

        // The result is a 32-character lowercase hex MD5 digest.
        return GetMD5Hash(signString.ToString() + secret).ToLower();
    }

    //字符串Base64 编码
    public static string EncodeBase64Str(string Str) {
        return Convert.ToBase64String(Encoding.Default.GetBytes(Str));
    }

    //Base64字符串解码
    public static string DecodeBase64Str(string code) {
        string decode = "";
        // A malformed Base64 input throws here, outside the try. Only the UTF-8 decoding step
        // falls back to returning the input unchanged.
        byte[] bytes = Convert.FromBase64String(code);
        try {
            decode = Encoding.GetEncoding("utf-8").GetString(bytes);
        } catch {
            decode = code;
        }
        return decode;
    }

    /// <summary>
    /// Expects content in the form "iv#ciphertext" and decrypts the second part with the app secret
    /// as key and the first part as IV. Empty input, or any input that does not split into exactly
    /// two parts, yields "".
    /// </summary>
    private static string DecodePayHelpersContent(string content) {
        if (content.Length == 0) return "";

        var strArr = content.Split('#');

        if (strArr.Length != 2) return "";

        var iv = strArr[0];
        var source = strArr[1];

        var aesTool = new AESTool(GetPayCenterAppSecret(), iv);

        return aesTool.Decipher(source);
    }


    //签名验证md5
    public static string GetMD5Hash(string input) {
        // Hashes the UTF-8 bytes and writes each of the 16 digest bytes as two lowercase hex
        // digits.
        MD5 md5Hash = MD5.Create();
        byte[] data = Encoding.UTF8.GetBytes(input);

        //md5加密
        data = md5Hash.ComputeHash(data);

        StringBuilder builder = new StringBuilder();
        foreach (byte btr in data) {
            builder.Append(btr.ToString("x2"));
        }

        return builder.ToString();
    }

    //随机字符串
    public static string RandomNonce() {
        // Range with int bounds excludes the upper bound, so each of the six picks is an index
        // from 0 to 61 of this 62-character set; characters may repeat.
        string s = "1234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        int x1 = UnityEngine.Random.Range(0, s.Length);
        int x2 = UnityEngine.Random.Range(0, s.Length);
        int x3 = UnityEngine.Random.Range(0, s.Length);
        int x4 = UnityEngine.Random.Range(0, s.Length);
        int x5 = UnityEngine.Random.Range(0, s.Length);
        int x6 = UnityEngine.Random.Range(0, s.Length);
        return s[x1].ToString() + s[x2] + s[x3] + s[x4] + s[x5] + s[x6];
    }

    /// <summary>
    /// Mutates and returns first, creating it when null. Keys already in first win, and entries in
    /// second with null values are skipped, so a caller's parameters cannot overwrite app_order_id
    /// or callback_url.
    /// </summary>
    public static Dictionary<string, string> MergeDictionary(Dictionary<string, string> first, Dictionary<string, string> second) {
        if (first == null) {
            first = new Dictionary<string, string>();
        }
        if (second == null) {
            return first;
        }

        foreach (var item in second.Keys) {
            if (!(first.ContainsKey(item)) && second[item] != null) {
                first.Add(item, second[item]);
            }
        }

        return first;
    }

    /// <summary>
    /// Copies the pairs into a key-sorted dictionary and drops entries whose value is null.
    /// </summary>
    public static SortedDictionary<string, object> ConvertDictionary(Dictionary<string, string> p) {
        SortedDictionary<string, object> t = new SortedDictionary<string, object>();

        foreach (var item in p.Keys) {
            if (!t.ContainsKey(item) && p[item] != null) {
                t.Add(item, p[item]);
            }
        }

        return t;
    }

    /// <summary>
    /// Converts each non-null value with ToString and drops null values.
    /// </summary>
    public static Dictionary<string, string> ConvertStringDictionary(Dictionary<string, object> p) {
        Dictionary<string, string> t = new Dictionary<string, string>();

        foreach (var item in p.Keys) {
            if (!t.ContainsKey(item) && p[item] != null) {
                t.Add(item, p[item].ToString());
            }
        }

        return t;
    }

    /// <summary>
    /// Produces "yyyyMMdd-HHmmss-" in UTC, then two numbers from 10000 to 19999 joined with no
    /// separator (ten digits), then "-" and the user id.
    /// </summary>
    public static string GetRandomOrderID() {
        string id = "";

        // II.时间精确到秒
        id = id + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + "-";

        // III.两段随机数
        id = id + UnityEngine.Random.Range(10000, 20000) + UnityEngine.Random.Range(10000, 20000);

        // IV.玩家 ID
        id = id + "-" + UserData.GetUserDataID();

        return id;
    }

    /*
    * 说明: CreditCard支付
    * charge_id：道具ID
    * name：道具名称
    * param：参数,需包含card_number
    * complete：返回函数
    */
    public static void SendCreditCardRequest(string charge_id, string item_amount, string name, Dictionary<string, string> param,
      Action<int, string> complete) {
        // Stored before anything is sent, so a later web-return query reports to this caller.
        ChargeCompletCallBack = complete;

        // A missing card_number key in param throws KeyNotFoundException here, before any request
        // is made.
        Dictionary<string, string> dic = new Dictionary<string, string>()
        {
          {"charge_id",charge_id},
          {"name",name},
          {"card_number",Convert.ToBase64String(Encoding.Default.GetBytes(param["card_number"]))},
        };

        //请求订单信息
        RequestPayOrderInformation(dic, (code, message, app_order_id) => {

            // Any failure to obtain an order id is reported as code 777.
            if (code != 0) {
                complete(777, message);
                return;
            }

            // On this path a non-"success" message is reported with code 2, where the PayPal path
            // uses 777.
            if (message != "success") {

                complete(2, message);
                return;
            }

            string callback_url = GetChargeCallbackUrl();

            Dictionary<string, string> args = new Dictionary<string, string>()
            {
            {"app_order_id", app_order_id},
            {"callback_url",callback_url}
            };

            // param is merged as given, so its raw card_number is also sent in the POST body
            // alongside the order id and callback URL.
            args = MergeDictionary(args, param);

            // A transport failure (success != 0) and a response that parses to null JSON both
            // report 777 with the generic failure message.
            NetHelperPayCenter.Instance.Post(GetPayCenterServerAddress() + "payments/credit_card",
            args, (respText, success) => {

                if (success != 0) {
                    complete(777, kChargeFailedMessage);
                    return;
                }

                Debug.Log("credit_card支付中心返回成功" + respText);
                JsonData root = JsonMapper.ToObject(respText);

                if (root != null) {
                    HandlePayCenterResponse(root, complete);
                } else {
                    complete(777, kChargeFailedMessage);
                }

            }, false);
        });

    }

    /*
    * 说明: Paypal支付
    * charge_id：道具ID
    * name：道具名称
    * param：参数
    * complete：返回函数
    */
    public static void SendPaypalRequest(string charge_id, string item_amount, string name, Dictionary<string, string> param,
      Action<int, string> complete) {
        // As with the card path, this replaces any stored callback from an earlier request.
        ChargeCompletCallBack = complete;


        Dictionary<string, string> dic = new Dictionary<string, string>()
        {
          {"charge_id",charge_id},
          {"name",name},
        };

        //请求订单信息
        RequestPayOrderInformation(dic, (code, message, app_order_id) => {

            if (code != 0) {
                complete(777, message);
                return;
            }

            if (message != "success") {

                complete(777, message);
                return;
            }


            string callback_url = GetChargeCallbackUrl();

            Dictionary<string, string> args = new Dictionary<string, string>()
            {
            {"app_order_id", app_order_id},
            {"callback_url",callback_url}
            };

            // Caller parameters are added, but they cannot replace app_order_id or callback_url.
            args = MergeDictionary(args, param);

            NetHelperPayCenter.Instance.Post(GetPayCenterServerAddress() + "payments/paypal",
            args, (respText, success) => {

                if (success != 0) {
                    complete(777, kChargeFailedMessage);
                    return;
                }

                Debug.Log("paypal支付中心返回成功" + respText);
                JsonData root = JsonMapper.ToObject(respText);

                if (root != null) {
                    HandlePayCenterResponse(root, complete);
                } else {
                    complete(777, kChargeFailedMessage);
                }

            }, false);
        });

    }


    //本地生成订单信息
    static void RequestPayOrderInformation(Dictionary<string, string> param, Action<int, string, string> complete) {

        // Clears the service order number so a stale value is not queried. HandlePayCenterResponse
        // sets it again from the response.
        PayCenterOrderNo = "";

        // Completes synchronously with code 0, "success" and a fresh id from GetRandomOrderID.
        if (complete != null) complete(0, "success", GetRandomOrderID());
    }

    //直接返回支付成功
    static void RequestChargeResultStatus(Dictionary<string, string> param, Action<int, JsonData> complete) {
        SortedDictionary<string, object> temp = ConvertDictionary(param);

        if (complete != null) complete(1, new JsonData());
    }

    /// <summary>
    /// Any status other than 1 is reported as 777 with the service's error_msg and ends the charge
    /// query. Otherwise data.step picks the path, and a missing step counts as "wait_form".
    /// </summary>
    static void HandlePayCenterResponse(JsonData jsonData, Action<int, string> complete) {
        JsonDAT root = new JsonDAT(jsonData);

        int status = root.GetInt("status", 0);
        if (status != 1) {
            Debug.Log("支付失败");
            JsonDAT error = new JsonDAT(root.GetObject("error"));
            string message = error.GetString("error_msg", kChargeFailedMessage);

            if (complete != null) complete(777, message);
            MonoSingleton<ChargeManager>.Instance.ChargeQueryEnd();
            return;
        }

        JsonDAT data = new JsonDAT(root.GetObject("data"));


        string step = data.GetString("step", "wait_form");
        string app_order_id = data.GetString("app_order_id", "");
        string order_no = data.GetString("order_no", "");



        PayCenterOrderNo = order_no;

        // Code 1 tells the caller that the service is waiting for form input, and no polling
        // starts.
        if (step == "wait_form") {
            Debug.Log("支付wait_form");
            if (complete != null) complete(1, "wait_form");
        } else if (step == "complete") {

            // Status 3 polls and reports through complete. Status 2 reports the failure at once
            // and then polls with no callback. Any other status polls with complete. handleMsg
            // stays false, so complete is called only if polling sees success.
            int orderStatus = data.GetInt("status", -1);
            if (orderStatus == 3) {
                QueryApiChargeInfo(complete);
            } else if (orderStatus == 2) {
                string message = data.GetString("error_msg", kChargeFailedMessage);
                if (complete != null) complete(777, message);
                QueryApiChargeInfo(null);
            } else {
                QueryApiChargeInfo(complete);
            }
        } else if (step == "webview") {
            Debug.Log("支付webview");


            string nativeUrl = data.GetString("url", "");

            // The monitor substrings are joined with "===", so ["a","b","c"] becomes "a===b===c";
            // an empty array gives "".
            JsonData sub_string = data.GetObject("monitor")["sub_string"];
            string subCodes = "";
            for (int i = 0; i < sub_string.Count; i++) {
                subCodes += sub_string[i].ToString();
                if (i != sub_string.Count - 1) {
                    subCodes += "===";
                }
            }

            // 处理一下 helpCenter
            if (data.HasKey("helpers")) {
                // Only the first helper entry is used; its content goes through
                // DecodePayHelpersContent before the web view gets it.
                var first = new JsonDAT(data.GetObject("helpers")[0]);

                var sub = first.GetString("sub_string", "");
                var content = DecodePayHelpersContent(first.GetString("content", ""));

                WDUtils.ShowWebView(subCodes, nativeUrl, sub, content);

            } else {
                WDUtils.ShowWebView(subCodes, nativeUrl, "", "");
            }

            // No callback here; the result arrives later, when QueryWebChargeInfo runs after the
            // player comes back.
            return;
        } else {
            // Any unrecognised step counts as failure, followed by silent polling.
            if (complete != null) complete(777, kChargeFailedMessage);
            QueryApiChargeInfo(null);
        }
    }

    private static void JumpWebUrl() {
    }

    public static void UpdateIpInfo(string ipv4, string ipv6) {
        // Stored as "ipv4,ipv6"; an empty part still leaves the comma.
        IPINFOString = ipv4 + "," + ipv6;
    }

    /// <summary>
    /// The service order number that QueryChargeResultStatus sends; it is set only from a
    /// successful charge response.
    /// </summary>
    static string PayCenterOrderNo = "";
    public static string kChargeFailedMessage = "Deposit failed, please try again!";
    static string PayCenterSeverOrderId = "";
    /// <summary>
    /// Counts queries in the current polling round. It is shared by all rounds and reset by
    /// ResetRequestTimes.
    /// </summary>
    static int askTimes = 0;
    static float requestTime = 0.0f;
    static float ApplePayChargeAmount = 0;//applePay原始支付价格
    static string AppUserAgent = "";
    static string IPINFOString = "";
    static int ApplePayMerchantId = 0;


    //苹果applePay支付成功时调用此方法
    //将价格存起来，以便重登再充值时价格匹配
    public static void SetApplePayChargeAmount(float amount) {
        ApplePayChargeAmount = amount;
    }

    //玩家从paycenter充值返回游戏内重新查询订单状态
    public static void QueryWebChargeInfo() {
        ResetRequestTimes();

        // Passes handleMsg as true, so a final failure after all retries also reaches the stored
        // callback.
        QueryChargeInfo(ChargeCompletCallBack, true);

    }

    /// <summary>
    /// Starts a fresh polling round; with handleMsg false, only a success is reported to complete.
    /// </summary>
    static void QueryApiChargeInfo(Action<int, string> complete, bool handleMsg = false) {
        ResetRequestTimes();
        QueryChargeInfo(complete, handleMsg);

    }

    static void ResetRequestTimes() {
        askTimes = 0;
    }

    static void QueryChargeInfo(Action<int, string> complete = null, bool handleMsg = false) {
        // Incremented before the query, so the first call sees 1.
        askTimes = askTimes + 1;
        Debug.Log("QueryChargeInfo");
        QueryChargeResultStatus((code, message) => {

            // Code 3 means the order completed. Polling stops at once, the charge query ends, and
            // complete receives 3.
            if (code == 3) {
                MonoSingleton<ChargeManager>.Instance.ChargeQueryEnd();
                if (complete != null) complete(3, message);
                return;
            }

            // Retries wait askTimes seconds. Calls 1 to 4 schedule retries after 1, 2, 3 and 4
            // seconds, so at most five queries run over about ten seconds before the fifth failure
            // ends polling.
            if (askTimes <= 4) {
                MonoSingleton<G>.Instance.Delay(1.0f * askTimes, delegate {
                    QueryChargeInfo(complete, handleMsg);
                });
            } else {
                MonoSingleton<ChargeManager>.Instance.ChargeQueryEnd();
                // A final failure is reported only when handleMsg is set.
                if (handleMsg && complete != null) complete(code, message);
            }
        });
    }

    static void QueryChargeResultStatus(Action<int, string> complete) {
        Dictionary<string, string> temp = new Dictionary<string, string>();

        // Sends whatever order number was last stored; after RequestPayOrderInformation and before
        // any response it is "".
        temp.Add("order_no", PayCenterOrderNo);
        string url = "client/orders/query";

        NetHelperPayCenter.Instance.GET(GetPayCenterServerAddress() + url,
        temp, (respText, success) => {
            if (success != 0) {
                complete(777, kChargeFailedMessage);
                return;
            }

            Debug.Log("paypal支付中心返回成功" + respText);

            JsonData root = JsonMapper.ToObject(respText);

            if (root != null) {
                JsonDAT rootDAT = new JsonDAT(root);

                int status = rootDAT.GetInt("status", 0);
                if (status != 1) {
                    Debug.Log("支付失败");
                    JsonDAT error = new JsonDAT(rootDAT.GetObject("error"));
                    string message = error.GetString("error_msg", kChargeFailedMessage);
                    if (complete != null) complete(777, message);
                    return;
                }

                JsonDAT data = new JsonDAT(rootDAT.GetObject("data"));
                string app_order_id = data.GetString("app_order_id", "");
                string order_no = data.GetString("order_no", "");

                // Maps order status 3 to code 3 with an empty message and status 2 to 777 with the
                // service's error_msg. Any other status maps to 777 with an empty message, which
                // QueryChargeInfo treats as "not yet" and retries.
                int orderStatus = data.GetInt("status", -1);
                if (orderStatus == 3) {
                    Debug.Log("支付complete,查询后台数据");
                    if (complete != null) complete(3, "");

                } else if (orderStatus == 2) {
                    string message = data.GetString("error_msg", kChargeFailedMessage);
                    if (complete != null) complete(777, message);
                } else {
                    if (complete != null) complete(777, "");
                }

                return;
            } else {
                if (complete != null) complete(777, kChargeFailedMessage);
                return;
            }
        }, true);
    }
}
