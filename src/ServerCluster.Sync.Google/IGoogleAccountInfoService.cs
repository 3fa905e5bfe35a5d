namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// What a Google account's refresh token gives access to: a check, its calendars and its mail folders.
/// </summary>
public interface IGoogleAccountInfoService
{
  Task<TestResult> Test(string refreshToken);
  Task<IList<GoogleCalendarFolder>> LoadAllCalendarFolders(string refreshToken);
  Task<IList<GoogleEmailFolder>> LoadAllEmailFolders(string refreshToken);
}
