/*
 * An attendee of a calendar item: name, address and reply state.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.Calendar;

[Serializable]
public class Participant
{
  public string Name { get; set; }
  public string Email { get; set; }
  public ParticipantStatus Status { get; set; }
}
