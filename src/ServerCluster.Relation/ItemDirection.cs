/*
 * The two values an ItemRelation's Direction property can take.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.Relation;

public enum ItemDirection
{
  TO,
  FROM
}
