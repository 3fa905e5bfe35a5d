using Microsoft.Extensions.Logging;
using PELDEBEX.Utils.Common;

#nullable disable
namespace PELDEBEX.ServerCluster.License;

/// <summary>
/// Stands in for the product's licence service (IUserLicenseService): it always refuses, granting no
/// client feature to any user, and logs each refusal.
/// </summary>
public class RefusingUserLicenseService : IUserLicenseService
{
  private readonly ILogger logger = AppLogger.CreateLogger(typeof(RefusingUserLicenseService));

  public UserLicense LoadByUserId(Guid userId)
  {
    logger.LogWarning("Licence refused for owner {ownerId}", userId);
    return new UserLicense { ClientLicense = new ClientLicense() };
  }
}
