// The start: does the host's part. Usage: <paypal|credit_card> <charge_id> <name> [card_number]
using System;
using System.Collections.Generic;

public static class Program {
    public static void Main(string[] args) {
        // Set before any request, since the tests expect PayCenter's order IDs to end with this
        // ID.
        UserData.SetUserDataID("10001");
        MonoSingleton<ChargeManager>.Instance.OnChargeQueryEnd.AddListener(() => Console.WriteLine("shop: charge query ended"));

        // Stays true when no callback comes, as for an unpaid PayPal order, or when the last code
        // is 1, which is an unpaid order in PayCenterServer's statuses. In both cases the order is
        // queried below.
        bool waiting = true;
        Action<int, string> complete = (code, message) => {
            Console.WriteLine("callback: code " + code + ", message \"" + message + "\"");
            waiting = code == 1;
        };

        if (args[0] == "credit_card") {
            // A missing fourth argument sends an empty card number, which PayCenterServer refuses.
            Dictionary<string, string> param = new Dictionary<string, string> { { "card_number", args.Length > 3 ? args[3] : "" } };
            PayCenter.SendCreditCardRequest(args[1], "", args[2], param, complete);
        } else {
            PayCenter.SendPaypalRequest(args[1], "", args[2], new Dictionary<string, string>(), complete);
        }

        if (waiting) {
            Console.WriteLine("player back in the game: querying the order");
            PayCenter.QueryWebChargeInfo();
        }
    }
}
