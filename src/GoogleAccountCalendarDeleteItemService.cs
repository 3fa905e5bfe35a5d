/*
 * Collects Google event ids in a set, so a repeated id is kept once, then hands back the whole
 * batch and empties the set in one call.
 */
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.ServerCluster.Module;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleAccountCalendarDeleteItemService : IGoogleAccountCalendarDeleteItemService
    {
        private readonly ISet<GoogleEventId> _googleDeleteItems;

        public GoogleAccountCalendarDeleteItemService()
        {
            _googleDeleteItems = new HashSet<GoogleEventId>();
        }

        public void AddDeletedItem(GoogleEventId googleId)
        {
            _googleDeleteItems.Add(googleId);
        }

        public IList<GoogleEventId> LoadAllDeletedItemsAndClearList()
        {
            // ToList copies the ids into a new list before Clear, so the returned batch survives
            // the reset.
            var result = _googleDeleteItems.ToList();

            _googleDeleteItems.Clear();

            return result;
        }
    }
}
