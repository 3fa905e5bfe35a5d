using System.Linq.Expressions;
using System.Reflection;
using PELDEBEX.ServerCluster.Object.Interface;
using PELDEBEX.ServerCluster.Server.Config;
using PELDEBEX.Utils.Json;

#nullable disable
namespace PELDEBEX.ServerCluster.Object;

/// <summary>
/// Keeps the table of T (named by its [Item]) as one JSON file in the data folder; each call reads
/// and writes the whole file.
/// </summary>
public class ObjectDao<T> : IObjectDao<T> where T : class
{
  private static string FilePath => Path.Combine(AppSettings.DataFolder,
    (typeof(T).GetCustomAttribute<ItemAttribute>()?.Name ?? typeof(T).Name) + ".json");

  public IList<T> Find(Expression<Func<T, bool>> where)
  {
    return Change(items => items.Where(where.Compile()).ToList(), false);
  }

  public void Insert(T item)
  {
    Change(items => { items.Add(item); return null; }, true);
  }

  public void Update(T item, Expression<Func<T, bool>> where)
  {
    var match = where.Compile();
    Change(items => { for (var i = 0; i < items.Count; i++) if (match(items[i])) items[i] = item; return null; }, true);
  }

  public void Delete(Expression<Func<T, bool>> where)
  {
    var match = where.Compile();
    Change(items => { items.RemoveAll(e => match(e)); return null; }, true);
  }

  private static IList<T> Change(Func<List<T>, IList<T>> action, bool write)
  {
    return JsonUtils.ChangeFile(FilePath, action, write);
  }
}
