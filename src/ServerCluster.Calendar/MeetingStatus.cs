/*
 * The meeting state of a calendar item, from irrelevant to cancelled.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.Calendar;

public enum MeetingStatus
{
  IRRELEVENT,
  MEETING,
  MEETING_RECEIVED,
  MEETING_CANCELED
}
