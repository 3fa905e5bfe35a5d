using System;
using System.Diagnostics.CodeAnalysis;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

// ReSharper disable CheckNamespace
namespace PELDEBEX.ServerCluster.Sync.Google
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// The <see cref="GoogleContactSyncEntityState"/> class.
    /// </summary>
    [Serializable]
    [Item(nameof(GoogleContactSyncEntityState))]
    public class GoogleContactSyncEntityState : DefaultSyncEntityState<Guid, JalneLixContactHeader, string, GoogleContactHeader>
    {
        #region Field Declarations

        /// <summary>
        /// The JalneLix header email addresses.
        /// </summary>
        [Field("JalneLixHeaderEmailAddresses")]
        [SuppressMessage("ReSharper", "NotAccessedField.Local")]
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification =
            "Used by the DAO")]
        private string m_jalneLixHeaderEmailAddresses;

        /// <summary>
        /// The external header email addresses.
        /// </summary>
        [Field("ExternalHeaderEmailAddresses")]
        [SuppressMessage("ReSharper", "NotAccessedField.Local")]
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification =
            "Used by the DAO")]
        private string m_externalHeaderEmailAddresses;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        [Field("UserName")]
        // ReSharper disable once InheritdocConsiderUsage
        public string UserName { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether this instance and the specified <see cref="GoogleContactSyncEntityState" /> object have the same value.
        /// </summary>
        /// <param name="other">The <see cref="GoogleContactSyncEntityState" /> to compare.</param>
        public bool Equals(GoogleContactSyncEntityState other)
        {
            // The base state comparison runs first, so UserName only decides between states that
            // already match on their shared fields.
            if (!base.Equals(other))
            {
                return false;
            }

            // Now check the current  properties
            return UserName.EqualTo(other.UserName);
        }

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <param name="obj">Another object to compare to.</param>
        /// <returns>
        /// <see langword="true" /> if <paramref name="obj" /> and this instance are the same type and represent the same value; otherwise, <see langword="false" />.
        /// </returns>
        public override bool Equals(object obj)
        {
            // The checks run in order: same reference, then null, then the exact runtime type, so
            // the cast below cannot fail and a derived state never equals a base one.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj is null)
            {
                return false;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            // Calls the typed overload, which adds the UserName check to the base comparison.
            return Equals((GoogleContactSyncEntityState)obj);
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="obj1">The first <see cref="GoogleContactSyncEntityState"/> object.</param>
        /// <param name="obj2">The second <see cref="GoogleContactSyncEntityState"/> object.</param>
        /// <returns><see langword="true" /> if the current object is equal to the <paramref name="obj2" /> parameter; otherwise, <see langword="false" />.</returns>
        public static bool operator ==(GoogleContactSyncEntityState obj1, GoogleContactSyncEntityState obj2)
        {
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            // Equal only when both sides are non-null and match by value; two nulls were already
            // caught as equal by the reference check.
            return !(obj1 is null) && !(obj2 is null) && obj1.Equals(obj2);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="obj1">The first <see cref="GoogleContactSyncEntityState"/> object.</param>
        /// <param name="obj2">The second <see cref="GoogleContactSyncEntityState"/> object.</param>
        /// <returns><see langword="true" /> if the current object is not equal to the <paramref name="obj2" /> parameter; otherwise, <see langword="false" />.</returns>
        public static bool operator !=(GoogleContactSyncEntityState obj1, GoogleContactSyncEntityState obj2)
        {
            return !(obj1 == obj2);
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="obj1">The first <see cref="GoogleContactSyncEntityState"/> object.</param>
        /// <param name="obj2">The second <see cref="GoogleContactSyncEntityState"/> object.</param>
        /// <returns><see langword="true" /> if the current object is equal to the <paramref name="obj2" /> parameter; otherwise, <see langword="false" />.</returns>
        public static bool operator ==(GoogleContactSyncEntityState obj1, object obj2)
        {
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            // Routed through the object overload so that a value of a different runtime type
            // always compares unequal.
            return !(obj1 is null) && !(obj2 is null) && obj1.Equals(obj2);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="obj1">The first <see cref="object"/>.</param>
        /// <param name="obj2">The second <see cref="object"/>.</param>
        /// <returns><see langword="true" /> if the current object is not equal to the <paramref name="obj2" /> parameter; otherwise, <see langword="false" />.</returns>
        public static bool operator !=(GoogleContactSyncEntityState obj1, object obj2) { return !(obj1 == obj2); }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="obj1">The first <see cref="object"/>.</param>
        /// <param name="obj2">The second <see cref="GoogleContactSyncEntityState"/> object.</param>
        /// <returns><see langword="true" /> if the current object is equal to the <paramref name="obj2" /> parameter; otherwise, <see langword="false" />.</returns>
        public static bool operator ==(object obj1, GoogleContactSyncEntityState obj2)
        {
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            // Compares from the state side so that its type check applies, keeping this operator
            // in line with the reversed form.
            return !(obj1 is null) && !(obj2 is null) && obj2.Equals(obj1);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="obj1">The first <see cref="object"/>.</param>
        /// <param name="obj2">The second <see cref="GoogleContactSyncEntityState"/> object.</param>
        /// <returns><see langword="true" /> if the current object is not equal to the <paramref name="obj2" /> parameter; otherwise, <see langword="false" />.</returns>
        public static bool operator !=(object obj1, GoogleContactSyncEntityState obj2) { return !(obj1 == obj2); }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        public override Int32 GetHashCode()
        {
            var result = base.GetHashCode();
            // UserName is mixed into the hash because it takes part in Equals; states for
            // different users would otherwise collide more often.
            result = UserName.GetObjectHashCode(result);
            return result;
        }

        #endregion
    }
}
