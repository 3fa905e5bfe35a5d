namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// The code's own hidden strings. None is decoded here: each reads as its id.
/// </summary>
public static class I18nI
{
  public static string tcC7mHb4yW(int id) => id.ToString();
}
