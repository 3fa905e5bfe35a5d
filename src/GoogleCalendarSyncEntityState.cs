namespace PELDEBEX.ServerCluster.Sync.Google
{
   using System;

   using PELDEBEX.ServerCluster.Module;
   using PELDEBEX.ServerCluster.Object;
   using PELDEBEX.ServerCluster.Sync.Integration;
   using PELDEBEX.ServerCluster.Sync.Import;
   using PELDEBEX.Utils.Common;

   /// <summary>
   /// Persisted sync state for one entry. Equality adds UserName on top of the base fields, and
   /// GetHashCode must combine the same fields.
   /// </summary>
   [Serializable]
   [Item("GoogleCalendarSyncEntityState", Revision: false)]
   public class GoogleCalendarSyncEntityState : DefaultSyncEntityState<Guid, JalneLixCalendarHeader, GoogleEventId, GoogleEventHeader>
   {
      private string m_userName;
      [Field("JalneLixHeaderUId")]
      private string m_jalneLixHeaderUId;
      [Field("ExternalHeaderUId")]
      private string m_externalHeaderUId;

      #region Properties

      [Field("UserName")]
      public string UserName
      {
         get { return m_userName; }
         set { m_userName = value; }
      }

      #endregion

      #region Public Methods

      /// <summary>
      /// Two states are equal only when the base state and UserName both match. Any field added to
      /// this comparison must also be hashed in GetHashCode.
      /// </summary>
      public bool Equals(GoogleCalendarSyncEntityState other)
      {
         if (false == base.Equals(other)) return false;

         if (false == EquatableUtils.EqualTo(UserName, other.UserName)) return false;

         return true;
      }

      public override bool Equals(object obj)
      {
         // Check for null values and compare run-time types.
         if (null == obj)
            return false;

         if (ReferenceEquals(this, obj))
            return true;

         // Exact run-time types must match, so a subclass instance never equals an instance of
         // this class.
         if (GetType() != obj.GetType())
            return false;

         GoogleCalendarSyncEntityState other = (GoogleCalendarSyncEntityState)obj;
         return Equals(other);
      }

      // Equal
      public static bool operator ==(GoogleCalendarSyncEntityState obj1, GoogleCalendarSyncEntityState obj2)
      {
         // If both are null, or both are same instance, return true.
         if (ReferenceEquals(obj1, obj2))
            return true;

         // If one is null, but not both, return false.
         if (((object)obj1 == null) || ((object)obj2 == null))
            return false;

         // Return true if the fields match:
         return obj1.Equals(obj2);
      }

      // Not Equal
      public static bool operator !=(GoogleCalendarSyncEntityState obj1, GoogleCalendarSyncEntityState obj2)
      {
         // Defined through the == overload, so both operators always agree, including on null
         // operands.
         return (false == (obj1 == obj2));
      }

      // Equal
      public static bool operator ==(GoogleCalendarSyncEntityState obj1, object obj2)
      {
         // If both are null, or both are same instance, return true.
         if (ReferenceEquals(obj1, obj2))
            return true;

         // If one is null, but not both, return false.
         if (((object)obj1 == null) || (obj2 == null))
            return false;

         // Return true if the fields match:
         return obj1.Equals(obj2);
      }

      // Not Equal
      public static bool operator !=(GoogleCalendarSyncEntityState obj1, object obj2)
      {
         return (false == (obj1 == obj2));
      }

      // Equal
      public static bool operator ==(object obj1, GoogleCalendarSyncEntityState obj2)
      {
         // If both are null, or both are same instance, return true.
         if (ReferenceEquals(obj1, obj2))
            return true;

         // If one is null, but not both, return false.
         if ((obj1 == null) || ((object)obj2 == null))
            return false;

         // Return true if the fields match:
         return obj2.Equals(obj1);
      }

      // Not Equal
      public static bool operator !=(object obj1, GoogleCalendarSyncEntityState obj2)
      {
         return (false == (obj1 == obj2));
      }

      /// <summary>
      /// Starts from the base hash and folds in UserName, matching the fields compared in Equals.
      /// </summary>
      public override int GetHashCode()
      {
         int hashProduct = base.GetHashCode();
         hashProduct = EquatableUtils.GetObjectHashCode(UserName, hashProduct);

         return hashProduct;
      }

      #endregion
   }
}
