/*
 * Compares and hashes values by content and walks any non-string sequence element by element, so
 * header classes can compare lists such as email addresses by value.
 */
using System.Collections;

#nullable disable
namespace PELDEBEX.Utils.Common;

/// <summary>
/// Null-safe equality and hash codes; sequences (other than strings) compare element by element.
/// </summary>
public static class EquatableUtils
{
  private const int Seed = 17;

  public static bool EqualTo<T>(this T a, T b)
  {
    return IsObjectEqual(a, b);
  }

  public static bool IsObjectEqual(object a, object b)
  {
    // Null equals only null.
    if (a == null || b == null) return a == null && b == null;
    // Strings compare as whole values; other sequences must match in length and then pairwise, in
    // order, recursively.
    if (a is IEnumerable first && b is IEnumerable second && !(a is string) && !(b is string))
    {
      var left = first.Cast<object>().ToList();
      var right = second.Cast<object>().ToList();
      return left.Count == right.Count && left.Zip(right, IsObjectEqual).All(e => e);
    }
    return a.Equals(b);
  }

  public static int GetObjectHashCode(this object value, int hashProduct = Seed)
  {
    unchecked
    {
      if (value is IEnumerable items && !(value is string))
      {
        foreach (var item in items) hashProduct = GetObjectHashCode(item, hashProduct);
        return hashProduct;
      }
      // Each value folds in as hash*31+code, e.g. seed 17 and code 5 give 532; null adds 0, and an
      // empty sequence leaves the hash unchanged.
      return hashProduct * 31 + (value?.GetHashCode() ?? 0);
    }
  }

  public static T ParseEnum<T>(this string value, bool ignoreCase) where T : struct
  {
    return (T)Enum.Parse(typeof(T), value, ignoreCase);
  }

  public static bool IsDefault<T>(this T value)
  {
    return EqualityComparer<T>.Default.Equals(value, default);
  }
}
