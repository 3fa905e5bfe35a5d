namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// The product side's mail sync position (mail is only imported, so there is none to keep).
/// </summary>
[Serializable]
public class JalneLixEmailSyncHeaderInfo
{
}
