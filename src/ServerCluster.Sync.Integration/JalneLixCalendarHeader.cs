#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Integration;

[Serializable]
public class JalneLixCalendarHeader : DefaultEntityHeaderBase<Guid>
{
  public string UId { get; set; }
}
