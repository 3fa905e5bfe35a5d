namespace PELDEBEX.ServerCluster.Sync.Google
{
   using System;

   using PELDEBEX.Utils.Common;

   /// <summary>
   /// Identifies an external event by its event id together with its calendar id. Both parts take
   /// part in equality and hashing.
   /// </summary>
   [Serializable]
   public class GoogleEventId : IEquatable<GoogleEventId>
   {
      private string m_id;
      private string m_calendarId;

      #region Properties

      public string Id
      {
         get { return m_id; }
         set { m_id = value; }
      }
      public string CalendarId
      {
         get { return m_calendarId; }
         set { m_calendarId = value; }
      }
      #endregion

      #region Public Methods

      /// <summary>
      /// Joins the two parts with an underscore: CalendarId "a" and Id "b" give "a_b". A null part
      /// becomes empty, so a null CalendarId gives "_b".
      /// </summary>
      public override string ToString()
      {
         return CalendarId + "_" + Id;
      }

      /// <summary>
      /// Both Id and CalendarId must match. The same Id in two different calendars counts as a
      /// different event.
      /// </summary>
      public bool Equals(GoogleEventId other)
      {
         if (ReferenceEquals(this, other)) return true;

         // Check for null values and compare run-time types.
         if (null == other)
            return false;

         if (false == EquatableUtils.EqualTo(Id, other.Id)) return false;
         if (false == EquatableUtils.EqualTo(CalendarId, other.CalendarId)) return false;

         return true;
      }

      public override bool Equals(object obj)
      {
         // Check for null values and compare run-time types.
         if (null == obj)
            return false;

         if (ReferenceEquals(this, obj))
            return true;

         // Exact run-time types must match before the field comparison runs.
         if (GetType() != obj.GetType())
            return false;

         GoogleEventId other = (GoogleEventId)obj;
         return Equals(other);
      }

      // Equal
      public static bool operator ==(GoogleEventId obj1, GoogleEventId obj2)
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
      public static bool operator !=(GoogleEventId obj1, GoogleEventId obj2)
      {
         // Defined through the == overload, so null handling is the same for both operators.
         return (false == (obj1 == obj2));
      }

      // Equal
      public static bool operator ==(GoogleEventId obj1, object obj2)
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
      public static bool operator !=(GoogleEventId obj1, object obj2)
      {
         return (false == (obj1 == obj2));
      }

      // Equal
      public static bool operator ==(object obj1, GoogleEventId obj2)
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
      public static bool operator !=(object obj1, GoogleEventId obj2)
      {
         return (false == (obj1 == obj2));
      }

      /// <summary>
      /// Hashes Id first and then folds in CalendarId, the same two fields Equals compares.
      /// </summary>
      public override int GetHashCode()
      {
         int hashProduct = EquatableUtils.GetObjectHashCode(Id);
         hashProduct = EquatableUtils.GetObjectHashCode(CalendarId, hashProduct);

         return hashProduct;
      }

      #endregion
   }
}
