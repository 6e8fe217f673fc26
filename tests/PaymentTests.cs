/*
 * Runs PayCenter's payment jobs end to end against a PayCenterServer on a free loopback port,
 * whose API address goes into PAYCENTER_SERVER_ADDRESS. Pay sets the status the server gives new
 * orders, sends a card or PayPal request and returns the recorded callbacks. The assertions
 * therefore expect every callback to have arrived by the time the send call returns. The server
 * and the variable are static and shared by all tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

// Runs PayCenter's jobs against the payment center stand-in, started here on a free loopback port.
public class PaymentTests {
    private static readonly PayCenterServer server = StartServer();

    private static PayCenterServer StartServer() {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        // Port 0 lets the OS pick a free port, which is freed again for the listener.
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        PayCenterServer started = new PayCenterServer("http://127.0.0.1:" + port + "/");
        started.Start();
        Environment.SetEnvironmentVariable("PAYCENTER_SERVER_ADDRESS", "http://127.0.0.1:" + port + "/api/v1/");
        return started;
    }

    // every callback as "code message"
    private static List<string> Pay(int status, string cardNumber) {
        server.NextStatus = status;
        List<string> calls = new List<string>();
        Action<int, string> complete = (code, message) => calls.Add(code + " " + message);
        if (cardNumber == null) {
            PayCenter.SendPaypalRequest("gold_100", "", "100 Gold", new Dictionary<string, string>(), complete);
        } else {
            PayCenter.SendCreditCardRequest("gold_100", "", "100 Gold",
                new Dictionary<string, string> { { "card_number", cardNumber } }, complete);
        }
        return calls;
    }

    [Fact]
    public void CreditCard() {
        Assert.Equal(new[] { "1 wait_form" }, Pay(1, "4111111111111111"));

        int ends = 0;
        MonoSingleton<ChargeManager>.Instance.OnChargeQueryEnd.AddListener(() => ends++);
        // Expected for a paid order: code 3, an empty message and one OnChargeQueryEnd event.
        Assert.Equal(new[] { "3 " }, Pay(3, "4111111111111111"));
        Assert.Equal(1, ends);

        // A declined order and a refused request both come back as code 777 with the server's
        // error_msg.
        Assert.Equal(new[] { "777 card declined" }, Pay(2, "4111111111111111"));
        Assert.Equal(new[] { "777 card_number is required" }, Pay(1, ""));
    }

    [Fact]
    public void PaypalPaidShowsTheHelpTextAndReturns() {
        WebView.ShownContent = null;
        // The paid checkout page redirects to checkout/return, which matches both the helper and a
        // monitor. So the help text is shown in plain form and the order is queried.
        Assert.Equal(new[] { "3 " }, Pay(3, null));
        Assert.Equal(PayCenterServer.HelpText, WebView.ShownContent);
    }

    [Fact]
    public void PaypalUnpaidIsQueriedWhenThePlayerReturns() {
        List<string> calls = Pay(1, null);
        // An unpaid checkout page does not redirect, and its address matches no monitor, so
        // nothing is called back yet.
        Assert.Empty(calls);

        Stopwatch watch = Stopwatch.StartNew();
        PayCenter.QueryWebChargeInfo();
        // five asks, waiting 1 + 2 + 3 + 4 seconds between them
        Assert.InRange(watch.Elapsed.TotalSeconds, 10, 20);
        Assert.Equal(new[] { "777 " }, calls);
    }

    [Fact]
    public void RefusedRequests() {
        // With another secret no signature matches. The secret is restored in finally because the
        // server is shared.
        server.Secret = "ANOTHER_SECRET";
        try {
            Assert.Equal(new[] { "777 invalid sign" }, Pay(1, "4111111111111111"));
        } finally {
            server.Secret = "YOUR_APP_SECRET";
        }

        string address = PayCenter.GetPayCenterServerAddress();
        // Nothing normally listens on loopback port 1, so sending fails.
        Environment.SetEnvironmentVariable("PAYCENTER_SERVER_ADDRESS", "http://127.0.0.1:1/api/v1/");
        try {
            Assert.Equal(new[] { "777 " + PayCenter.kChargeFailedMessage }, Pay(1, "4111111111111111"));
        } finally {
            Environment.SetEnvironmentVariable("PAYCENTER_SERVER_ADDRESS", address);
        }
    }
}
