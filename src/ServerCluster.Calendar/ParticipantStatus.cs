/*
 * An attendee's reply state: unknown, awaiting, accepted or not accepted.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.Calendar;

public enum ParticipantStatus
{
  UNKNOWN,
  AWAITING,
  ACCEPTED,
  NOT_ACCEPTED
}
