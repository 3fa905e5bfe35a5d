/*
 * Which change to a sync account an AccountChangedEventArgs reports.
 */
namespace PELDEBEX.ServerCluster.Sync.Integration;

public enum OperationType
{
  Add,
  Update,
  Delete
}
