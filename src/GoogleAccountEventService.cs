/*
 * Relays three parameterless signals, for contacts, calendar and email. Each Trigger method
 * invokes its event's handlers synchronously on the caller's thread and does nothing when no
 * handler is attached.
 */
using System;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google;

public class GoogleAccountEventService : IGoogleAccountEventService
{
    public event Action ContactSyncEvent;

    public void TriggerContactSyncEvent()
    {
        ContactSyncEvent?.Invoke();
    }

    public event Action CalendarSyncEvent;

    public void TriggerCalendarSyncEvent()
    {
        CalendarSyncEvent?.Invoke();
    }

    public event Action EmailSyncEvent;

    public void TriggerEmailSyncEvent()
    {
        EmailSyncEvent?.Invoke();
    }
}
