/*
 * The client features a licence can grant; one is defined.
 */
namespace PELDEBEX.ServerCluster.License;

public enum ClientFeatureType
{
  JalneLixwNotifications
}
