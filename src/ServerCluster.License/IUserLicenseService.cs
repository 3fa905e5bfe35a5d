namespace PELDEBEX.ServerCluster.License;

/// <summary>
/// The licences of the product's users.
/// </summary>
public interface IUserLicenseService
{
  UserLicense LoadByUserId(Guid userId);
}
