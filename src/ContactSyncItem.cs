using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;


namespace PELDEBEX.ServerCluster.Sync.Google {
	/// <summary>
	/// Represents an item which will be in the sync list. This class is placed in order to make
	/// this sync process as generic as posssible, whereby we want it to be able to sync across
	/// different source types (such as Outlook)
	/// </summary>
	public class ContactSyncItem : GoogleSyncEntity {

		/// <summary>
		/// Gets or sets the ID (the contact's ID if the contact is non-null; otherwise, the stored ID)
		/// </summary>
		public Guid Id {
			get {
				// While a contact is attached its own ID wins, so a value assigned through the
				// setter is ignored until ContactLong is set back to null.
				return ContactLong == null ? _id : ContactLong.Contact.Id;
			}
			set {
				// Only the stored fallback is written, and the attached contact's ID is never
				// changed here.
				_id = value;
			}
		}
		private Guid _id;


		/// <summary>
		/// Gets or sets the contact
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private ContactLong _contactLong;
		public ContactLong ContactLong {
			get { return _contactLong; }
			set { _contactLong = value; }
		}


		/// <summary>
		/// Gets or sets the company names of the client contact (if this is a client contact)
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private IList<string> _companyNames;
		public IList<string> CompanyNames {
			get { return _companyNames; }
			set { _companyNames = value; }
		}

        
        /// <summary>
		/// Gets the name of the item (to be displayed in the title bar)
		/// </summary>
		public override string DisplayTitle {
			get {
				// Null when no contact is attached, so callers showing a title must handle a
				// missing name.
				return ContactLong == null ? null : ContactLong.Contact.ToString();
			}
		}
    }
}
