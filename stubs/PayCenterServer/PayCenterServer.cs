// Stand-in for the payment center's web service: an HttpListener serving api/v1/ and the checkout
// pages, orders kept in memory. Every order stays unpaid unless a test's own call sets NextStatus.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using LitJson;

public class PayCenterServer {
    public const string AppKey = "YOUR_APP_KEY";
    public const string HelpText = "Log in to PayPal and confirm the payment, then you return to the game.";

    public string Secret = "YOUR_APP_SECRET";
    // status of the next orders: 1 unpaid, 3 paid, 2 declined
    public int NextStatus = 1;

    private readonly string prefix;
    private readonly HttpListener listener = new HttpListener();
    private readonly Dictionary<string, Order> orders = new Dictionary<string, Order>();

    private class Order {
        public string No;
        public string AppOrderId;
        public int Status;
    }

    public static void Main(string[] args) {
        PayCenterServer server = new PayCenterServer(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
        server.Start();
        Console.WriteLine("Payment center stand-in listening on " + server.prefix);
        Thread.Sleep(Timeout.Infinite);
    }

    public PayCenterServer(string prefix) {
        this.prefix = prefix;
        listener.Prefixes.Add(prefix);
    }

    public void Start() {
        listener.Start();
        new Thread(() => {
            while (true) Handle(listener.GetContext());
        }) { IsBackground = true }.Start();
    }

    private void Handle(HttpListenerContext context) {
        string path = context.Request.Url.AbsolutePath.Substring(new Uri(prefix).AbsolutePath.Length);
        HttpListenerResponse response = context.Response;
        string body = "";
        if (path.StartsWith("api/v1/")) {
            body = Api(path.Substring("api/v1/".Length), context.Request).ToJson();
        } else if (path == "checkout/return") {
            body = "<html><body>Back to the game.</body></html>";
        } else if (path.StartsWith("checkout/")) {
            string no = path.Substring("checkout/".Length);
            if (orders.TryGetValue(no, out Order order) && order.Status == 3) {
                response.Redirect(prefix + "checkout/return?order_no=" + no);
            }
            body = "<html><body>Pay for order " + no + "</body></html>";
        } else {
            response.StatusCode = 404;
        }
        response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
        response.Close();
    }

    private JsonData Api(string path, HttpListenerRequest request) {
        NameValueCollection args = HttpUtility.ParseQueryString(
            request.HttpMethod == "POST" ? new StreamReader(request.InputStream).ReadToEnd() : request.Url.Query);
        if (args["app_key"] != AppKey || args["sign"] != Sign(args)) return Fail("invalid sign");

        if (path == "client/orders/query") {
            if (!orders.TryGetValue(args["order_no"] ?? "", out Order found)) return Fail("order not found");
            return Success(OrderData(found));
        }
        if (path != "payments/credit_card" && path != "payments/paypal") return Fail("not found");
        if (path == "payments/credit_card" && string.IsNullOrEmpty(args["card_number"])) return Fail("card_number is required");

        Order order = new Order { No = "PC" + (orders.Count + 1), AppOrderId = args["app_order_id"], Status = NextStatus };
        orders[order.No] = order;
        JsonData data = OrderData(order);
        if (path == "payments/paypal") {
            data["step"] = "webview";
            data["url"] = prefix + "checkout/" + order.No;
            data["monitor"] = new JsonData();
            data["monitor"]["sub_string"] = new JsonData();
            data["monitor"]["sub_string"].Add("checkout/return");
            data["monitor"]["sub_string"].Add("checkout/cancel");
            JsonData helper = new JsonData();
            helper["sub_string"] = "checkout/";
            helper["content"] = Encipher(HelpText);
            data["helpers"] = new JsonData();
            data["helpers"].Add(helper);
        } else {
            data["step"] = order.Status == 1 ? "wait_form" : "complete";
        }
        return Success(data);
    }

    private static JsonData OrderData(Order order) {
        JsonData data = new JsonData();
        data["app_order_id"] = order.AppOrderId;
        data["order_no"] = order.No;
        data["status"] = order.Status;
        if (order.Status == 2) data["error_msg"] = "card declined";
        return data;
    }

    private static JsonData Success(JsonData data) {
        JsonData root = new JsonData();
        root["status"] = 1;
        root["data"] = data;
        return root;
    }

    private static JsonData Fail(string message) {
        JsonData root = new JsonData();
        root["status"] = 0;
        root["error"] = new JsonData();
        root["error"]["error_msg"] = message;
        return root;
    }

    // keys sorted; Base64 of each key and of each non-empty value, then "&"; the secret; lowercase hex MD5
    private string Sign(NameValueCollection args) {
        StringBuilder text = new StringBuilder();
        foreach (string key in args.AllKeys.Where(k => k != "sign").OrderBy(k => k, StringComparer.Ordinal)) {
            text.Append(Base64(key) + (string.IsNullOrEmpty(args[key]) ? "" : Base64(args[key])) + "&");
        }
        return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text + Secret)));
    }

    private static string Base64(string text) {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    // "<iv>#<Base64>": AES-128-CBC, PKCS7, key the MD5 of the secret
    private string Encipher(string text) {
        string chars = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        string iv = new string(Enumerable.Range(0, 16).Select(i => chars[Random.Shared.Next(chars.Length)]).ToArray());
        using (Aes aes = Aes.Create()) {
            aes.Key = MD5.HashData(Encoding.UTF8.GetBytes(Secret));
            return iv + "#" + Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), Encoding.UTF8.GetBytes(iv)));
        }
    }
}
