#nullable disable
namespace PELDEBEX.ServerCluster.Entity;

public enum ReminderType
{
  POPUP,
  EMAIL
}
