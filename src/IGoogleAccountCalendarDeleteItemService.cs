/*
 * Declares a collection of deleted Google event ids, which are added one at a time and read back
 * as a list.
 */
using System.Collections.Generic;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public interface IGoogleAccountCalendarDeleteItemService
    {
        void AddDeletedItem(GoogleEventId googleId);

        IList<GoogleEventId> LoadAllDeletedItemsAndClearList();
    }
}
