#nullable disable
namespace PELDEBEX.Utils.Common;

public static class CollectionExtensions
{
  public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
  {
    foreach (var item in items) collection.Add(item);
  }

  /// <summary>
  /// Cuts a list into chunks of at most size items, in order.
  /// </summary>
  public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> items, int size)
  {
    var chunk = new List<T>(size);
    foreach (var item in items)
    {
      chunk.Add(item);
      if (chunk.Count == size)
      {
        yield return chunk;
        chunk = new List<T>(size);
      }
    }
    if (chunk.Count > 0) yield return chunk;
  }
}
