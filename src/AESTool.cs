/*
 * Decrypts Base64 AES-CBC ciphertext to UTF-8 text. The key is the 16-byte MD5 of the given key
 * string, and the IV's UTF-8 bytes must number exactly 16.
 */
using System;
using System.Security.Cryptography;
using System.Text;

//AES-128-CBC, PKCS7: 密钥为key的MD5, iv为16个字符
public class AESTool {
    private readonly byte[] key;
    private readonly byte[] iv;

    public AESTool(string key, string iv) {
        this.key = MD5.HashData(Encoding.UTF8.GetBytes(key));
        this.iv = Encoding.UTF8.GetBytes(iv);
    }

    public string Decipher(string source) {
        using (Aes aes = Aes.Create()) {
            aes.Key = key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(source), iv));
        }
    }
}
