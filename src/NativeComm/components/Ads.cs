/*
 * Works as the ad component over the native channel. The public methods send numbered commands
 * with request id 0. handleCommand reads status replies, which either update the
 * interstitial-loaded flag or invoke the registered show callback. showInterstitial sends only
 * after a load status reported OK, and it clears the flag first, so a second call returns false
 * until another load status arrives.
 */
using System;
using System.Collections.Generic;

namespace NativeComm.components
{
	public class Ads: BaseComp
	{
		private const int SHOW_ADS = 1;
		private const int HIDE_ADS = 2;
		private const int LOAD_INTERSTITIAL = 3;
		private const int SHOW_INTERSTITIAL = 4;

		private const int R_INT_AD_STATUS = 1;
		private const int R_INT_AD_SHOW_STATUS = 2;

		private Boolean intAdLoaded;
		private Action<Boolean> showCB;

		public Ads (int commId, NComm nComm): base(commId, nComm) { }

		public void setIntAdShowCB(Action<Boolean> showCB) {
			this.showCB = showCB;
		}

		public bool hasIntAd() {
			return intAdLoaded;
		}

		public void showAds() {
			send(SHOW_ADS, 0);
		}

		public void hideAds() {
			send(HIDE_ADS, 0);
		}

		public void loadInterstitial() {
			send(LOAD_INTERSTITIAL, 0);
		}

		public Boolean showInterstitial() {
			if (intAdLoaded) {
				intAdLoaded = false;
				send(SHOW_INTERSTITIAL, 0);
				return true;
			}
			return false;
		}

		override public void handleCommand(Int32 command, Int32 reqId, Int32 arg1, Int32 arg2,
			Dictionary<String, Object> data) {
			switch (command) {
				// Any arg1 other than OK, ERROR included, counts as false for both statuses.
				case R_INT_AD_STATUS: onIntAdStatusChanged(arg1 == OK); break;
				case R_INT_AD_SHOW_STATUS: onIntAdShowStatus(arg1 == OK); break;
			}
		}

		private void onIntAdStatusChanged(Boolean status) {
			intAdLoaded = status;
		}

		private void onIntAdShowStatus(Boolean status) {
			if (showCB != null) {
				showCB(status);
			}
		}



	}
}
