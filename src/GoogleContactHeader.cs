using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

// ReSharper disable CheckNamespace
namespace PELDEBEX.ServerCluster.Sync.Google
// ReSharper restore CheckNamespace
{
    // ReSharper disable UnusedMember.Global
    // ReSharper disable VirtualMemberCallInContructor
    /// <summary>
    /// The <see cref="GoogleContactHeader"/> class.
    /// </summary>
    [Serializable]
    // ReSharper disable once RedundantExtendsListEntry
    public class GoogleContactHeader : DefaultEntityHeaderBase<string>, IEquatable<GoogleContactHeader>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the email addresses.
        /// </summary>
        public IList<string> EmailAddresses { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether this instance and the specified <see cref="GoogleContactHeader"/> object have the same value.
        /// </summary>
        /// <param name="other">The <see cref="GoogleContactHeader"/> to compare.</param>
        public bool Equals(GoogleContactHeader other)
        {
            // The base comparison runs first and must also reject a null other, because the next
            // line dereferences it.
            if (!base.Equals(other))
            {
                return false;
            }

            // Now check the current  properties
            return EmailAddresses.EqualTo(other.EmailAddresses);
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
            // The exact type check keeps a derived header from comparing equal to a base one, so
            // equality stays symmetric.
            return ReferenceEquals(this, obj) || obj is GoogleContactHeader other && other.GetType() == GetType() && Equals(other);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        public override Int32 GetHashCode()
        {
            var result = base.GetHashCode();
            // Folds the email list into the base hash so that headers which are equal under Equals
            // also hash alike, as dictionaries and sets need.
            result = EmailAddresses.GetObjectHashCode(result);
            return result;
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="obj1">The first <see cref="object"/>.</param>
        /// <param name="obj2">The second <see cref="object"/>.</param>
        /// <returns><see langword="true" /> if the current object is equal to the <paramref name="obj2" /> parameter; otherwise, <see langword="false" />.</returns>
        public static bool operator ==(GoogleContactHeader obj1, GoogleContactHeader obj2)
        {
            // Two null references compare equal here; after this, one null side alone gives false.
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            return !(obj1 is null) && !(obj2 is null) && obj1.Equals(obj2);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="obj1">The first <see cref="object"/>.</param>
        /// <param name="obj2">The second <see cref="object"/>.</param>
        /// <returns><see langword="true" /> if the current object is not equal to the <paramref name="obj2" /> parameter; otherwise, <see langword="false" />.</returns>
        public static bool operator !=(GoogleContactHeader obj1, GoogleContactHeader obj2)
        {
            return !(obj1 == obj2);
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="obj1">The first <see cref="object"/>.</param>
        /// <param name="obj2">The second <see cref="object"/>.</param>
        /// <returns><see langword="true" /> if the current object is equal to the <paramref name="obj2" /> parameter; otherwise, <see langword="false" />.</returns>
        public static bool operator ==(GoogleContactHeader obj1, object obj2)
        {
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            // A null left side is unequal to any non-null right side, and the comparison goes
            // through the object overload of Equals, so only a header of the same exact type can
            // match.
            return obj1?.Equals(obj2) ?? false;
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="obj1">The first <see cref="object"/>.</param>
        /// <param name="obj2">The second <see cref="object"/>.</param>
        /// <returns><see langword="true" /> if the current object is not equal to the <paramref name="obj2" /> parameter; otherwise, <see langword="false" />.</returns>
        public static bool operator !=(GoogleContactHeader obj1, object obj2) { return !(obj1 == obj2); }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="obj1">The first <see cref="object"/>.</param>
        /// <param name="obj2">The second <see cref="object"/>.</param>
        /// <returns><see langword="true" /> if the current object is equal to the <paramref name="obj2" /> parameter; otherwise, <see langword="false" />.</returns>
        public static bool operator ==(object obj1, GoogleContactHeader obj2)
        {
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            // Comparison runs from the header side so that the type check in Equals decides the
            // result, giving the same answer as the reversed operands.
            return !(obj1 is null) && obj2?.Equals(obj1) == true;
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="obj1">The first <see cref="object"/>.</param>
        /// <param name="obj2">The second <see cref="object"/>.</param>
        /// <returns><see langword="true" /> if the current object is not equal to the <paramref name="obj2" /> parameter; otherwise, <see langword="false" />.</returns>
        public static bool operator !=(object obj1, GoogleContactHeader obj2) { return !(obj1 == obj2); }

        #endregion
    }
}
