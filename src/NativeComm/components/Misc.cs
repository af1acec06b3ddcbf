using System;
using System.Collections.Generic;

namespace NativeComm.components {
	/// <summary>
	/// Misc component for auxiliary components.
	/// </summary>
	public class Misc : BaseComp {

		// ---------------------- Const types ------------------------

		/// <summary>
		/// None platform variants - No plays services, no app world etc..
		/// </summary>
		public const int PLATFORM_VARIANT_NONE = 0;

		/// <summary>
		/// G Play services choosen.
		/// </summary>
		public const int PLATFORM_VARIANT_PLAY = 1;

		/// <summary>
		/// Amazon specific.
		/// </summary>
		public const int PLATFORM_VARIANT_AMAZON = 2;

		/// <summary>
		/// App World specific.
		/// </summary>
		public const int PLATFORM_VARIANT_APPWORLD = 3;

		/// <summary>
		/// Store variants of the Android build, as the platform variant reply's arg1 gives them.
		/// </summary>
		public enum GooglePlayVariant { GOOGLE_PLAY = 0, YANDEX, SLIDEME }

		// ---------------------- Command ids ------------------------

		/// <summary>
		/// Checks to see if the app has been upgraded.
		/// </summary>
		private const int MISC_UPGRADED = 1;
		/// <summary>
		/// Show Alert
		/// </summary>
		private const int MISC_ALERT = 2;
		/// <summary>
		/// Get Platform Variant
		/// </summary>
		private const int MISC_GET_PLATFORM_VARIANT = 3;
		/// <summary>
		/// Platform hardware
		/// </summary>
		private const int MISC_PLATFORM_HARDWARE = 4;
		/// <summary>
		/// Show Android Toast.
		/// </summary>
		private const int MISC_TOAST = 5;

		/// <summary>
		/// Get package version.
		/// </summary>
		private const int MISC_GET_PACKAGE_VERSION = 6;

		// ---------------------- Response Ids ------------------------
		private const int R_MISC_UPGRADED = 1;
		/// <summary>
		/// R_MISC_ACTIVITY has no matching command; it arrives whenever the native side reports an
		/// activity starting or ending.
		/// </summary>
		private const int R_MISC_ACTIVITY = 2;
		private const int R_MISC_ALERT = 3;
		private const int R_MISC_GET_PLATFORM_VARIANT = 4;
		private const int R_MISC_PLATFORM_HARDWARE = 5;
		private const int R_MISC_GET_PACKAGE_VERSION = 6;

		// ---------------------- Helper Fields ------------------------

		private Action<bool> activityCB;
		/// <summary>
		/// Counts activity starts not yet ended, and never goes below zero.
		/// </summary>
		private int activityCalled;

		public Misc (int commId, NComm nComm) : base (commId, nComm) {	}

		/// <summary>
		/// Sets the activity call back.
		/// </summary>
		/// <param name="cb">True if the activity got started, false otherwise.</param>
		public void setActivityCB (Action<bool> cb) {
			// May be null; activity events are then only counted.
			this.activityCB = cb;
		}


		/// <summary>
		/// Checks if the app was upgraded.
		/// </summary>
		/// <param name="state">Call back</param>
		public void checkUpgraded (Action<bool> state) {
			int cid = this.addCallbacks (new object[] { state });
			this.send (Misc.MISC_UPGRADED, cid);	
		}

		/// <summary>
		/// Shows the alert.
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="msg">Message.</param>
		/// <param name="okBut">Ok button.</param>
		/// <param name="cancelBut">Cancel button.</param>
		/// <param name="okPressed">Call back it OK was pressed.</param>
		public void showAlert (string title, string msg, string okBut, string cancelBut, Action<bool> okPressed) {

			var data = new Dictionary<String, object> ();
			// Title and message are always sent; button labels are left out when null.
			data ["t"] = title;
			data ["m"] = msg;

			if (okBut != null) {
				data ["o"] = okBut;
			}

			if (cancelBut != null) {
				data ["c"] = cancelBut;
			}

			var cid = this.addCallbacks (new object[] { okPressed });

			// The reply's arg1 == 1 is passed to okPressed.
			this.send (MISC_ALERT, cid, data);
		}

		/// <summary>
		/// Gets the platform variant.
		/// </summary>
		/// <param name="cb">Call back with the platform<see cref="Misc.PLATFORM_VARIANT_NONE"/>, <see cref="Misc.PLATFORM_VARIANT_PLAY"/> or <see cref="Misc.PLATFORM_VARIANT_AMAZON"/>.</param>
		public void getPlatformVariant (Action<int, int> cb) {
			var cid = this.addCallbacks (new object[] { cb });
			this.send (MISC_GET_PLATFORM_VARIANT, cid);
		}

		/// <summary>
		/// Gets the platform hardware sensors.
		/// </summary>
		/// <param name="cb">Call back.</param>
		public void getPlatformHardware (Action<bool, bool> cb) {
			var cid = this.addCallbacks (new object[] { cb });
			this.send (MISC_PLATFORM_HARDWARE, cid);
		}

		/// <summary>
		/// Shows the android toast.
		/// </summary>
		/// <param name="t">String to show.</param>
		public void showToast (string t) {
			var data = new Dictionary<String, object> ();
			data ["t"] = t;

			// No reply is expected for a toast, so request id 0 is used.
			this.send (MISC_TOAST, 0, data);
		}

		/// <summary>
		/// Gets the package version. This uses the android packge manager to get the V_Code and V_name.
		/// </summary>
		/// <param name="cb">Call back the version string.</param>
		public void getPackageVersion(Action<String> cb){

			int cid = addCallbacks (new object[] { cb });
			this.send (MISC_GET_PACKAGE_VERSION, cid);
		}

		override public void handleCommand (int command, int reqId, int arg1, int arg2, Dictionary<string, object> data) {

			switch (command) {
			case R_MISC_UPGRADED:
				onUpgraded (arg1 == 1, reqId);
				break;
			case R_MISC_ACTIVITY:
				// Only the outermost start and end are reported. For example, start, start, end,
				// end calls activityCB(true) on the first start and activityCB(false) on the last
				// end, with nothing in between.
				if (arg1 == 1) {
					if (activityCalled == 0 && activityCB != null)
						activityCB (true);
					activityCalled++;
				} else {
					// An end with the counter already at zero reports nothing and leaves the
					// counter at zero.
					if (activityCalled == 1 && activityCB != null)
						activityCB (false);
					if (activityCalled > 0)
						activityCalled--;
				}
				break;
			case R_MISC_ALERT:
				var cbAlert = getCallback<Action<bool>> (reqId, 0);
				cbAlert (arg1 == 1);
				break;
			case R_MISC_GET_PLATFORM_VARIANT:
				var cb = getCallback<Action<int, int>> (reqId, 0);
				// Both args are handed over unchanged; arg1 is the platform variant.
				cb (arg1, arg2);
				break;
			case R_MISC_PLATFORM_HARDWARE:
				var cb1 = getCallback<Action<bool, bool>> (reqId, 0);
				// Each arg is true only when it is 1.
				cb1 (arg1 == 1, arg2 == 1);
				break;
			case R_MISC_GET_PACKAGE_VERSION:
				onGetPackageVersion (data, reqId);
				break;
			}
		}

		private void onUpgraded (bool state, int reqId) {
			var cb = getCallback<Action<bool>> (reqId, 0);
			cb (state);
		}

		private void onGetPackageVersion(Dictionary<string, object> data, int reqId) {

			// The reply must carry "v"; a null value reaches the callback as null.
			var version = (string)data ["v"];

			var cb = getCallback<Action<String>> (reqId, 0);

			cb (version);
		}


	}
}
