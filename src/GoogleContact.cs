using System;
using System.Collections.Generic;
using Google.Apis.PeopleService.v1.Data;

// ReSharper disable CheckNamespace
namespace PELDEBEX.ServerCluster.Sync.Google
// ReSharper restore CheckNamespace
{
    // ReSharper disable UnusedMember.Global
    // ReSharper disable VirtualMemberCallInContructor
    /// <summary>
    /// The <see cref="GoogleContact"/> class.
    /// </summary>
    [Serializable]
    public class GoogleContact
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleContact"/> class.
        /// </summary>
        public GoogleContact()
        {
            // Create the Contact
            Contact = new Person
                      {
                          Memberships = new List<Membership>()
                      };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the <see cref="Person"/>.
        /// </summary>
        public Person Contact { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="byte"/> array for the photo.
        /// </summary>
        public byte[] PhotoBytes { get; set; }

        /// <summary>
        /// Gets the value that indicates if the <see cref="PhotoBytes"/> are not <see langword="null"/>.
        /// </summary>
        public bool HasPhoto => PhotoBytes != null && PhotoBytes.Length > 0;

        #endregion
    }
}
