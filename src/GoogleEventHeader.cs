namespace PELDEBEX.ServerCluster.Sync.Google
{
   using System;

   using PELDEBEX.ServerCluster.Sync.Integration;
   using PELDEBEX.Utils.Common;

   /// <summary>
   /// Header of an external event. Equality adds UId on top of the base header fields.
   /// </summary>
   [Serializable]
   public class GoogleEventHeader : DefaultEntityHeaderBase<GoogleEventId>, IEquatable<GoogleEventHeader>
   {
      private string m_uid;

      #region Properties

      public string UId
      {
         get { return m_uid; }
         set { m_uid = value; }
      }
      #endregion

      #region Public Methods

      /// <summary>
      /// Equal only when the base header fields and UId both match. GetHashCode must hash the same
      /// fields.
      /// </summary>
      public bool Equals(GoogleEventHeader other)
      {
         if (false == base.Equals(other)) return false;

         if (false == EquatableUtils.EqualTo(UId, other.UId)) return false;

         return true;
      }

      public override bool Equals(object obj)
      {
         // Check for null values and compare run-time types.
         if (null == obj)
            return false;

         if (ReferenceEquals(this, obj))
            return true;

         // Exact run-time types must match, so a subclass header never equals a base-class header.
         if (GetType() != obj.GetType())
            return false;

         var other = (GoogleEventHeader)obj;
         return Equals(other);
      }

      // Equal
      public static bool operator ==(GoogleEventHeader obj1, GoogleEventHeader obj2)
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
      public static bool operator !=(GoogleEventHeader obj1, GoogleEventHeader obj2)
      {
         // Defined through the == overload, so == and != always give opposite results.
         return (false == (obj1 == obj2));
      }

      // Equal
      public static bool operator ==(GoogleEventHeader obj1, object obj2)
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
      public static bool operator !=(GoogleEventHeader obj1, object obj2)
      {
         return (false == (obj1 == obj2));
      }

      // Equal
      public static bool operator ==(object obj1, GoogleEventHeader obj2)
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
      public static bool operator !=(object obj1, GoogleEventHeader obj2)
      {
         return (false == (obj1 == obj2));
      }

      /// <summary>
      /// Base hash combined with UId, matching the fields compared in Equals.
      /// </summary>
      public override int GetHashCode()
      {
         int hashProduct = base.GetHashCode();
         hashProduct = EquatableUtils.GetObjectHashCode(UId, hashProduct);

         return hashProduct;
      }
      #endregion
   }
}
