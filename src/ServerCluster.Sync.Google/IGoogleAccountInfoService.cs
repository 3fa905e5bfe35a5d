namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// What a refresh token gives access to: a test of it, the owned calendars and the mail labels as folders.
/// </summary>
public interface IGoogleAccountInfoService
{
  Task<TestResult> Test(string refreshToken);
  Task<IList<GoogleCalendarFolder>> LoadAllCalendarFolders(string refreshToken);
  Task<IList<GoogleEmailFolder>> LoadAllEmailFolders(string refreshToken);
}
