using System;
using System.Collections.Generic;
using NativeComm.components.store;

namespace NativeComm.components {
	/// <summary>
	/// Store component - in-app products, purchases and the store pages.
	/// </summary>
	public class Store : BaseComp {

		// ---------------------- Const types ------------------------

		/// <summary>
		/// Store app types, as MarketInfo's market type.
		/// </summary>
		public enum APP_TYPES {
			IOS = MarketInfo.STORE_APPLE,
			GOOGLE_PLAY = MarketInfo.STORE_PLAY,
			WINDOWS10 = MarketInfo.STORE_WSA,
			GOOGLE_PLAY_YANDEX = 6,
			GOOGLE_PLAY_SLIDEME = 7
		}

		/// <summary>
		/// Transaction states, as StoreTransaction's state.
		/// </summary>
		public enum PURCHASE_STATE {
			PURCHASED = StoreTransaction.STATE_OK,
			USER_CANCELLED = StoreTransaction.STATE_ERROR,
			RESTORED = StoreTransaction.STATE_RESTORED
		}

		// ---------------------- Command ids ------------------------

		private const int STORE_INIT_LISTENER = 1;
		private const int STORE_PAY = 2;
		private const int STORE_RESTORE = 3;
		private const int STORE_GET_PRODUCT = 4;
		private const int STORE_FINISH_TRANSACTION = 5;
		private const int STORE_OPEN_PAGE = 6;
		private const int STORE_API_AVAILABILITY = 7;
		private const int STORE_AVAILABILITY = 8;
		private const int STORE_GET_PRODUCTS = 9;

		// ---------------------- Response Ids ------------------------

		/// <summary>
		/// R_STORE_TRANSACTION has no matching command; the native side pushes each transaction.
		/// </summary>
		private const int R_STORE_TRANSACTION = 1;
		private const int R_STORE_GET_PRODUCT = 3;
		private const int R_STORE_API_AVAILABILITY = 4;
		private const int R_STORE_AVAILABILITY = 5;
		private const int R_STORE_GET_PRODUCTS = 6;

		// ---------------------- Helper Fields ------------------------

		private Action<StoreTransaction> transactionCB;

		public Store (int commId, NComm nComm) : base (commId, nComm) { }

		/// <summary>
		/// Checks if the store API is there at all.
		/// </summary>
		/// <param name="cb">Call back - true if available.</param>
		public void getAPIAvailability (Action<bool> cb) {
			var cid = this.addCallbacks (new object[] { cb });
			this.send (STORE_API_AVAILABILITY, cid);
		}

		/// <summary>
		/// Checks if purchases can be made now.
		/// </summary>
		/// <param name="cb">Call back - true if available.</param>
		public void getStoreAvailability (Action<bool> cb) {
			var cid = this.addCallbacks (new object[] { cb });
			this.send (STORE_AVAILABILITY, cid);
		}

		/// <summary>
		/// Gets one product.
		/// </summary>
		/// <param name="spri">Product request.</param>
		/// <param name="onSuccess">The product, or null when the store does not know it.</param>
		/// <param name="onError">Could not reach the store.</param>
		public void getProduct (StoreProductRequestInfo spri, Action<StoreProduct> onSuccess, Action onError) {
			var cid = this.addCallbacks (new object[] { onSuccess, onError });
			this.send (STORE_GET_PRODUCT, cid, toData (spri));
		}

		/// <summary>
		/// Gets a list of products.
		/// </summary>
		/// <param name="spri">Product requests.</param>
		/// <param name="onSuccess">The products the store knows.</param>
		/// <param name="onError">Could not reach the store.</param>
		public void getProducts (StoreProductRequestInfo[] spri, Action<List<StoreProduct>> onSuccess, Action onError) {
			var cid = this.addCallbacks (new object[] { onSuccess, onError });
			this.send (STORE_GET_PRODUCTS, cid, toData (spri));
		}

		/// <summary>
		/// Starts a purchase. Its result comes only as a transaction from the native side.
		/// </summary>
		public void pay (StoreProduct product) {
			var data = new Dictionary<String, object> ();
			data ["i"] = product.productId;
			this.send (STORE_PAY, 0, data);
		}

		/// <summary>
		/// Restores the purchases; each restored one comes as a transaction.
		/// </summary>
		public void restore (StoreProductRequestInfo[] spri) {
			this.send (STORE_RESTORE, 0, toData (spri));
		}

		/// <summary>
		/// Sets the transaction call back and tells the native side to start delivering them.
		/// </summary>
		public void initListener (Action<StoreTransaction> cb) {
			this.transactionCB = cb;
			this.send (STORE_INIT_LISTENER, 0);
		}

		/// <summary>
		/// Tells the store the transaction has been handled.
		/// </summary>
		public void finishTransaction (StoreTransaction st) {
			var data = new Dictionary<String, object> ();
			if (st.productId != null) {
				data ["i"] = st.productId;
			}
			if (st.containerId != null) {
				data ["c"] = st.containerId;
			}
			this.send (STORE_FINISH_TRANSACTION, 0, st.state, 0, data);
		}

		/// <summary>
		/// Opens the store page of an app.
		/// </summary>
		/// <param name="info">The app's market info.</param>
		/// <param name="openInEmbeddedWindow">Open inside the app where the platform can.</param>
		/// <param name="openAppIfInstalled">Open the app itself when it is installed.</param>
		public void openStorePage (MarketInfo info, bool openInEmbeddedWindow, bool openAppIfInstalled) {
			var data = new Dictionary<String, object> ();
			info.export (data);
			this.send (STORE_OPEN_PAGE, 0, openInEmbeddedWindow ? 1 : 0, openAppIfInstalled ? 1 : 0, data);
		}

		override public void handleCommand (int command, int reqId, int arg1, int arg2, Dictionary<string, object> data) {

			switch (command) {
			case R_STORE_TRANSACTION:
				// A transaction with no listener set is dropped.
				if (transactionCB != null) {
					transactionCB (new StoreTransaction (data));
				}
				break;
			case R_STORE_API_AVAILABILITY:
			case R_STORE_AVAILABILITY:
				var cb = getCallback<Action<bool>> (reqId, 0);
				cb (arg1 == OK);
				break;
			case R_STORE_GET_PRODUCT:
				onGetProduct (arg1 == OK, reqId, data);
				break;
			case R_STORE_GET_PRODUCTS:
				onGetProducts (arg1 == OK, reqId, data);
				break;
			}
		}

		private void onGetProduct (bool isOK, int reqId, Dictionary<string, object> data) {
			if (isOK) {
				// A success with no data means the store does not know the product.
				var cb = getCallback<Action<StoreProduct>> (reqId, 0);
				cb (data == null ? null : new StoreProduct (data));
			} else {
				var eCb = getCallback<Action> (reqId, 1);
				eCb ();
			}
		}

		private void onGetProducts (bool isOK, int reqId, Dictionary<string, object> data) {
			if (isOK) {
				// Each entry of "l" has the keys of a single product; no data gives an empty list.
				var list = new List<StoreProduct> ();
				if (data != null) {
					foreach (Dictionary<string, object> d in (List<object>)data ["l"]) {
						list.Add (new StoreProduct (d));
					}
				}
				var cb = getCallback<Action<List<StoreProduct>>> (reqId, 0);
				cb (list);
			} else {
				var eCb = getCallback<Action> (reqId, 1);
				eCb ();
			}
		}

		private static Dictionary<string, object> toData (StoreProductRequestInfo spri) {
			var d = new Dictionary<string, object> ();
			d ["t"] = spri.productType;
			d ["i"] = spri.productId;
			return d;
		}

		private static Dictionary<string, object> toData (StoreProductRequestInfo[] spri) {
			var l = new List<object> (spri.Length);
			foreach (var i in spri) {
				l.Add (toData (i));
			}
			var d = new Dictionary<string, object> ();
			d ["l"] = l;
			return d;
		}
	}
}
