/*
 * Loads an RSA public key from a PEM file, by default Keys/public.pem under the app's base
 * directory. It checks Base64 signatures over UTF-8 text using SHA-256 with PKCS#1 padding, and
 * the caller owns and disposes the returned RSA instance.
 */
using System.Security.Cryptography;
using System.Text;

namespace PrireTix.Services;

public static class KeyService
{
    public static RSA LoadPublicKey()
    {
        string publicKeyPath = Path.Combine(AppContext.BaseDirectory, "Keys", "public.pem");
        return LoadPublicKey(publicKeyPath);
    }

    public static RSA LoadPublicKey(string publicKeyPath)
    {
        var rsa = RSA.Create();
        string publicKeyPem = File.ReadAllText(publicKeyPath);
        rsa.ImportFromPem(publicKeyPem);
        return rsa;
    }

    public static bool Verify(String text, string signature, RSA rsa)
    {
        byte[] dataBytes = Encoding.UTF8.GetBytes(text);
        byte[] signatureBytes = Convert.FromBase64String(signature);
        return rsa.VerifyData(dataBytes, signatureBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }

}
