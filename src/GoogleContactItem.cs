using System;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;


namespace PELDEBEX.ServerCluster.Sync.Google {
	/// <summary>
	/// Represents an item which will be in the sync list. This class is placed in order to make this sync process
	/// as generic as posssible, whereby we want it to be able to sync across different source types (such as Outlook)
	/// </summary>
	public class GoogleContactItem : IGoogleSyncEntity {

		/// <summary>
		/// Gets the Google contact item
		/// </summary>
		public GoogleContact Item { get; private set; }


		/// <summary>
		/// The item is stored as given; the members below dereference it without a null check.
		/// </summary>
		public GoogleContactItem(GoogleContact item) {
			Item = item;
		}


		public object GoogleItem {
			get {
				return Item;
			}
		}


		public string Id {
			get {
                // The Google ID is a full entry URI string, the same form that Load and Delete in
                // the contact service parse into a Uri.
                return Item.GoogleId;
			}
		}


		public DateTime LastModified {
			get {
				return Item.Modified;
			}
		}


		/// <summary>
		/// 获取或设置上一次同步的时间
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private DateTime _lastSync;
		/// <summary>
		/// The stored time has no effect on the values reported by LastModified or Id.
		/// </summary>
		public DateTime LastSync {
			get { return _lastSync; }
			set { _lastSync = value; }
		}


		/// <summary>
		/// 获取或设置是否被删除
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private bool _isDeleted;
		public bool IsDeleted {
			get { return _isDeleted; }
			set { _isDeleted = value; }
		}


		public string DisplayTitle {
			get {
				// Throws if the wrapped Google contact has no ContactLong attached.
				return Item.ContactLong.Contact.ToString();
			}
		}
	}
}
