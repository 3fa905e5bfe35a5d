using System.Linq.Expressions;

namespace PELDEBEX.ServerCluster.Object.Interface;

/// <summary>
/// A stored table of objects: query by expression, insert, replace and delete.
/// </summary>
public interface IObjectDao<T> where T : class
{
  IList<T> Find(Expression<Func<T, bool>> where);
  void Insert(T item);
  void Update(T item, Expression<Func<T, bool>> where);
  void Delete(Expression<Func<T, bool>> where);
}
