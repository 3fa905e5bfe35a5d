using System.Security.Cryptography;
using System.Text;

namespace PELDEBEX.Utils.Common;

/// <summary>
/// AES-256 (CBC) under the SHA-256 of a key; the result is base64 of the random IV followed by the cipher text.
/// </summary>
public class EncryptService : IEncryptService
{
  private readonly byte[] key;

  public EncryptService(string key)
  {
    using var sha = SHA256.Create();
    this.key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
  }

  public string Encrypt(string text)
  {
    using var aes = Aes.Create();
    aes.Key = key;
    aes.GenerateIV();
    using var encryptor = aes.CreateEncryptor();
    var plain = Encoding.UTF8.GetBytes(text);
    return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(plain, 0, plain.Length)).ToArray());
  }
}
