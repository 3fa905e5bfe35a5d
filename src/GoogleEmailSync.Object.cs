/*
 * Declares the data carried through Google email sync: the email record and its header form, the
 * per-entity sync state that pairs an internal header with a Google header plus a user name, the
 * cursor kept between runs, and the persisted sync info. The header and state types define value
 * equality through Equals, matching == and != overloads, and hash codes; the state type is
 * persisted through the DAO at the end.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    [Serializable]
    public class GoogleEmail
    {
        // Email Id in Google Gmail
        // https://developers.google.com/gmail/api/reference/rest/v1/users.messages#resource.users.messages
        public string Id { get; set; }
        
        // Path to store the eml version of the email
        public string EmlFilePath { get; set; }
        public string Subject { get; set; }
        public DateTime Date { get; set; }
        
        // Last change in the email
        // https://developers.google.com/gmail/api/reference/rest/v1/users.messages#Message.FIELDS.internal_date
        public DateTime ModifiedOn { get; set; }
        /// <summary>
        /// Starts as an empty set, so directions can be added to a new instance without a null
        /// check.
        /// </summary>
        public ISet<EmailDirection> EmailDirections { get; set; } = new HashSet<EmailDirection>();
        
        // Label Ids in Google Gmail
        public IList<string> LabelIds { get; set; }
    }
    
    public static class GoogleEmailExtensions
    {
        /// <summary>
        /// Copies only Id and ModifiedOn, the latter as Timestamp; subject, labels and the other
        /// fields are not carried into the header.
        /// </summary>
        public static GoogleEmailHeader ToHeader(this GoogleEmail googleEmail)
        {
            return new GoogleEmailHeader
            {
                Id = googleEmail.Id,
                Timestamp = googleEmail.ModifiedOn
            };
        }
    }

    [Serializable]
    public class GoogleEmailHeader : DefaultEntityHeaderBase<string>, IEquatable<GoogleEmailHeader>
    {
        /// <summary>
        /// Adds no fields of its own, so equality is exactly the base header equality.
        /// </summary>
        public bool Equals(GoogleEmailHeader other)
        {
            if (!base.Equals(other))
            {
                return false;
            }

            return true;
        }
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this))
            {
                return true;
            }
            
            if (obj is null)
            {
                return false;
            }

            // Compares exact runtime types, so an instance of a derived type never equals a plain
            // GoogleEmailHeader even with the same base values.
            if (obj.GetType() != base.GetType())
            {
                return false;
            }

            var other = (GoogleEmailHeader) obj;
            return Equals(other);
        }

        public static bool operator ==(GoogleEmailHeader? obj1, GoogleEmailHeader? obj2)
        {
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            if (obj1 is null || obj2 is null)
            {
                return false;
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(GoogleEmailHeader? obj1, GoogleEmailHeader? obj2)
        {
            return !(obj1 == obj2);
        }

        /// <summary>
        /// Mixed overloads route through Equals(object), so comparing against a value of any other
        /// runtime type yields false rather than throwing.
        /// </summary>
        public static bool operator ==(GoogleEmailHeader? obj1, object? obj2)
        {
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            if (obj1 is null || obj2 is null)
            {
                return false;
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(GoogleEmailHeader? obj1, object? obj2)
        {
            return !(obj1 == obj2);
        }

        public static bool operator ==(object? obj1, GoogleEmailHeader? obj2)
        {
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            if (obj1 is null || obj2 is null)
            {
                return false;
            }

            return obj2.Equals(obj1);
        }

        public static bool operator !=(object? obj1, GoogleEmailHeader? obj2)
        {
            return !(obj1 == obj2);
        }

        /// <summary>
        /// Delegates to the base hash, consistent with Equals adding no fields.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    [Serializable]
    [ItemAttribute("GoogleEmailSyncEntityState")]
    public class GoogleEmailSyncEntityState :
        DefaultSyncEntityState<System.Guid, JalneLixEmailHeader, string, GoogleEmailHeader>
    {
        [FieldAttribute("UserName")]
        public string UserName { get; set; }

        /// <summary>
        /// Equal only when the base state matches and UserName matches too, so the user name
        /// separates states that are otherwise the same.
        /// </summary>
        public bool Equals(GoogleEmailSyncEntityState other)
        {
            if (!base.Equals(other))
            {
                return false;
            }

            return EquatableUtils.IsObjectEqual(UserName, other.UserName);
        }
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this))
            {
                return true;
            }
            
            if (obj is null)
            {
                return false;
            }

            if (obj.GetType() != base.GetType())
            {
                return false;
            }

            var other = (GoogleEmailSyncEntityState) obj;
            return Equals(other);
        }

        public static bool operator ==(GoogleEmailSyncEntityState? obj1, GoogleEmailSyncEntityState? obj2)
        {
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            if (obj1 is null || obj2 is null)
            {
                return false;
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(GoogleEmailSyncEntityState? obj1, GoogleEmailSyncEntityState? obj2)
        {
            return !(obj1 == obj2);
        }

        public static bool operator ==(GoogleEmailSyncEntityState? obj1, object? obj2)
        {
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            if (obj1 is null || obj2 is null)
            {
                return false;
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(GoogleEmailSyncEntityState? obj1, object? obj2)
        {
            return !(obj1 == obj2);
        }

        public static bool operator ==(object? obj1, GoogleEmailSyncEntityState? obj2)
        {
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            if (obj1 is null || obj2 is null)
            {
                return false;
            }

            return obj2.Equals(obj1);
        }

        public static bool operator !=(object? obj1, GoogleEmailSyncEntityState? obj2)
        {
            return !(obj1 == obj2);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplication wrap on overflow instead of throwing; for example,
            // a base hash of 1 and a null UserName gives 397 ^ 0 = 397.
            unchecked
            {
                // Calculate hash code of base class, using prime number to avoid collision on products being equal
                return (base.GetHashCode() * 397) ^ (UserName != null ? UserName.GetHashCode() : 0);
            }
        }
    }

    /// <summary>
    /// Sync cursor for the Google side, read from the previous run and written for the next one by
    /// the external header service.
    /// </summary>
    [Serializable]
    public class GoogleEmailSyncHeaderInfo
    {
        /// <summary>
        /// Labels selected at the last sync; when the currently selected set differs, the header
        /// service clears HistoryId and runs a full query by date. Null is compared as an empty
        /// set.
        /// </summary>
        public ISet<string>? LabelIds { get; set; }
        /// <summary>
        /// Gmail history position returned by the last query; null makes the header service run a
        /// query by date instead of an incremental history query.
        /// </summary>
        public ulong? HistoryId { get; set; }
        /// <summary>
        /// Cut-off date of the last sync; if the account's configured date differs, a query by date
        /// runs instead of a history query.
        /// </summary>
        public DateTime SyncAfter { get; set; }
    }

    [Serializable]
    public class GoogleEmailSyncInfo : DefaultSyncInfo<JalneLixEmailSyncHeaderInfo, GoogleEmailSyncHeaderInfo>
    {
        public int AccountVersion { get; set; }
    }

    /// <summary>
    /// Adds nothing to ObjectDao; all persistence of GoogleEmailSyncEntityState comes from the base
    /// class.
    /// </summary>
    public class GoogleEmailSyncEntityStateDao :
        ObjectDao<GoogleEmailSyncEntityState>, IGoogleEmailSyncEntityStateDao
    {
    }
}
