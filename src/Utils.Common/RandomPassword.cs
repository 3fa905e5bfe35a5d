using System.Security.Cryptography;

namespace PELDEBEX.Utils.Common;

public static class RandomPassword
{
  private const string Characters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";

  /// <summary>
  /// A random string of the given length from letters and digits.
  /// </summary>
  public static string Generate(int length)
  {
    var bytes = new byte[length];
    using (var random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
    return new string(bytes.Select(b => Characters[b % Characters.Length]).ToArray());
  }
}
