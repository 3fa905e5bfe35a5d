/*
 * The item kinds an ItemRelation's RightType can name: calendar items only.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.Relation;

public enum ItemType
{
  CALENDARITEM
}
