namespace PELDEBEX.ServerCluster.Object;

/// <summary>
/// The kinds of entity the product links items to.
/// </summary>
public enum EntityType
{
  User,
  Task,
  Contact,
  Company,
  Calendar
}
