/*
 * Turns text into an encrypted string; EncryptService implements it with AES.
 */
namespace PELDEBEX.Utils.Common;

public interface IEncryptService
{
  string Encrypt(string text);
}
