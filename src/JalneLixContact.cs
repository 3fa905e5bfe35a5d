using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Client;

// ReSharper disable CheckNamespace
namespace PELDEBEX.ServerCluster.Sync.Google
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// The <see cref="JalneLixContact"/> class. 
    /// </summary>
    [Serializable]
    public class JalneLixContact
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="JalneLixContact"/> class.
        /// </summary>
        public JalneLixContact()
        {
            // Create the company names
            CompanyNames = new List<string>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the <see cref="ContactLong"/>.
        /// </summary>
        public ContactLong ContactLong { get; set; }

        /// <summary>
        /// Gets or sets the list of <see cref="string"/> company names.
        /// </summary>
        public IList<string> CompanyNames { get; set; }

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
