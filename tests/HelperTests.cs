/*
 * Pins PayCenter's static helpers to fixed outputs: the signature, MD5 hex, Base64 both ways,
 * dictionary merging and filtering, and the order ID and nonce formats.
 */
using System.Collections.Generic;
using Xunit;

public class HelperTests {
    [Fact]
    public void CalcSignatureSortsKeysAndSkipsEmptyValues() {
        // worked out with Python: md5(b64("a")+b64("1")+"&"+b64("b")+b64("金币")+"&"+b64("c")+"&"+secret)
        Dictionary<string, string> args = new Dictionary<string, string> { { "c", "" }, { "b", "金币" }, { "a", "1" } };
        // Keys arrive unsorted and c is empty, so a match checks both the key sort and the
        // empty-value rule.
        Assert.Equal("5a1c6d3aec2e9dd2f7f56012507c35c6", PayCenter.CalcSignature(args));
    }

    [Fact]
    public void PublicHelpers() {
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", PayCenter.GetMD5Hash("abc"));
        Assert.Equal("6YeR5biB", PayCenter.EncodeBase64Str("金币"));
        Assert.Equal("金币", PayCenter.DecodeBase64Str("6YeR5biB"));

        Assert.Empty(PayCenter.MergeDictionary(null, null));
        Dictionary<string, string> first = new Dictionary<string, string> { { "a", "1" } };
        // With a null second dictionary, the first dictionary itself is expected back, not a copy.
        Assert.Same(first, PayCenter.MergeDictionary(first, null));
        Dictionary<string, string> merged = PayCenter.MergeDictionary(first,
            new Dictionary<string, string> { { "a", "2" }, { "b", "3" }, { "c", null } });
        // Expected: first's values win, new keys are added, and null values are dropped.
        Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "b", "3" } }, merged);

        Dictionary<string, string> withNull = new Dictionary<string, string> { { "b", "2" }, { "a", "1" }, { "c", null } };
        // Expected: null values dropped and keys sorted.
        Assert.Equal(new[] { "a", "b" }, PayCenter.ConvertDictionary(withNull).Keys);
        Assert.Equal(new[] { "a", "b" }, PayCenter.ConvertStringDictionary(
            new Dictionary<string, object> { { "a", 1 }, { "b", "2" }, { "c", null } }).Keys);

        UserData.SetUserDataID("42");
        // Expected: digit groups of 8, 6 and 10, then the user ID set above.
        Assert.Matches(@"^\d{8}-\d{6}-\d{10}-42$", PayCenter.GetRandomOrderID());
        for (int i = 0; i < 200; i++) {
            Assert.Matches("^[0-9a-zA-Z]{6}$", PayCenter.RandomNonce());
        }
    }
}
