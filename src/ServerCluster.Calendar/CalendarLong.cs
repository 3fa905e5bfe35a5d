/*
 * A calendar item with body text, recurrence pattern, change timestamp, reminders and item
 * relations; both lists start as empty lists.
 */
#nullable disable
using PELDEBEX.ServerCluster.Relation;

namespace PELDEBEX.ServerCluster.Calendar;

[Serializable]
public class CalendarLong
{
  public Calendar Calendar { get; set; }
  public string BodyText { get; set; }
  public Recurrence Recurrence { get; set; }
  public DateTime Timestamp { get; set; }
  public IList<Reminder> Reminders { get; set; } = new List<Reminder>();
  public IList<ItemRelation> ItemRelations { get; set; } = new List<ItemRelation>();
}
