/*
 * Orders Gmail labels for display. Each label gets a rank: system labels listed in the table take
 * their fixed position, other non-user labels come right after them, and labels whose Type is
 * "user" come last. Labels with equal rank are then sorted by Name using ordinal, case-sensitive
 * comparison.
 */
using System;
using System.Collections.Generic;
using Google.Apis.Gmail.v1.Data;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleEmailLabelComparer : IComparer<Label>
    {
        /// <summary>
        /// Rank of each known system label id, looked up without regard to case.
        /// </summary>
        private readonly IDictionary<string, int> ORDER;

        public GoogleEmailLabelComparer()
        {
            ORDER = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
            {
                ["INBOX"] = 1,
                ["SENT"] = 2,
                ["DRAFT"] = 3,
                ["SPAM"] = 4,
                ["TRASH"] = 5,
                ["STARRED"] = 6,
                ["IMPORTANT"] = 7,
                ["UNREAD"] = 8,
                ["CATEGORY_PERSONAL"] = 9
            };
        }

        public int Compare(Label x, Label y)
        {
            var xOrder = this.GetSortOrder(x);
            var yOrder = this.GetSortOrder(y);

            // Equal rank covers two user labels, two unlisted system labels or the same id; the
            // tie is broken by name, so two user labels "Work" and "Home" sort as "Home" then
            // "Work".
            if (xOrder == yOrder)
            {
                return String.Compare(x?.Name, y?.Name, StringComparison.Ordinal);
            }
            else
            {
                return xOrder.CompareTo(yOrder);
            }
        }

        private int GetSortOrder(Label label)
        {
            // User labels get Int32.MaxValue so they sort after every system rank.
            if (label.Type.EqualsInvariant("user"))
            {
                return Int32.MaxValue;
            }
            else if (this.ORDER.TryGetValue(label.Id, out var result))
            {
                return result;
            }
            else
            {
                // Unlisted system labels get 10 (9 entries plus one), placing them after
                // CATEGORY_PERSONAL but before user labels.
                return this.ORDER.Count + 1;
            }
        }
    }
}
