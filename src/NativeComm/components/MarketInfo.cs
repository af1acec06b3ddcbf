using System;
using System.Collections.Generic;

namespace NativeComm.components {
	/// <summary>
	/// Rating market info
	/// </summary>
	public class MarketInfo {

		// --- Store Types ---

		/// <summary>
		/// Store - iTunes
		/// </summary>
		public const int STORE_APPLE = 1;
		/// <summary>
		/// Store - Play Store
		/// </summary>
		public const int STORE_PLAY = 2;
		/// <summary>
		/// Store - Amazon
		/// </summary>
		public const int STORE_AMAZON = 3;
		/// <summary>
		/// Store - App World
		/// </summary>
		public const int STORE_APPWORLD = 4;
		/// <summary>
		/// Store - WSA
		/// </summary>
		public const int STORE_WSA = 5;

		/// <summary>
		/// Market type.
		/// </summary>
		public readonly int marketType;

		/// <summary>
		/// Package name.
		/// </summary>
		public readonly string packageName;

		/// <summary>
		/// Market ID - Or apple ID.
		/// </summary>
		public readonly string marketId;

		/// <summary>
		/// Web rating ID.
		/// </summary>
		public readonly string marketWebId;

		/// <summary>
		/// Other field used - Like Amazon ASIN.
		/// </summary>
		public readonly string marketOtherId;

		/// <summary>
		/// Normal store without extra IDs.
		/// Like AMAZON, PLAY, WSA
		/// </summary>
		/// <param name="marketType" >One of {<see cref="STORE_AMAZON">, <see cref="STORE_APPWORLD"/>, <see cref="STORE_PLAY">, <see cref="STORE_WSA"/>}</param>
		/// <param name="packageName">Package name.</param>
		public MarketInfo (int marketType, string packageName) {
			// The shorter constructors leave marketId, marketWebId and marketOtherId null, and
			// export then leaves them out.
			this.marketType = marketType;
			this.packageName = packageName;
		}

		/// <summary>
		/// Overload - For iOS Apple.
		/// </summary>
		/// <param name="marketType">Should be <see cref="STORE_APPLE"/></param>
		/// <param name="packageName">Bundle id.</param>
		/// <param name="marketId">Apple ID.</param>
		public MarketInfo (int marketType, string packageName, string marketId) : this (marketType, packageName) {
			this.marketId = marketId;
		}
	
		/// <summary>
		/// Overload - For Apple including the web host extra.
		/// </summary>
		/// <param name="marketType "><see cref="MarketInfo.STORE_APPLE"/></param>
		/// <param name="packageName">Bundle id</param>
		/// <param name="marketId">Apple rating ID</param>
		/// <param name="marketWebId">App ID to direct the user to the web host of the app store.</param>
		public MarketInfo (int marketType, string packageName, string marketId, string marketWebId) :
			this (marketType, packageName, marketId) {

			this.marketWebId = marketWebId;
		}

	

		/// <summary>
		/// iOS Apple Native rating dialog specific.
		/// </summary>
		/// <param name="marketType">Should be <see cref="MarketInfo.STORE_APPLE"/></param>
		/// <param name="packageName">Bundle ID.</param>
		/// <param name="marketId">Apple Market ID</param>
		/// <param name="marketWebId">App ID for opening web site host for app store.</param>
		/// <param name="marketOtherId">Bundle Version of the app for opening native rate dialog.</param>
		public MarketInfo (int marketType, string packageName, string marketId, string marketWebId, string marketOtherId) :
			this (marketType, packageName, marketId, marketWebId) {

			this.marketOtherId = marketOtherId;
		}

		public MarketInfo (Dictionary<string, object> d) {
			// A dictionary filled by export holds an int here, while one decoded from JSON may
			// hold a long, so both are accepted. A long outside the int range throws. "mt" is
			// required; the other keys are optional and become null when absent.
			marketType = d ["mt"] is int ? (int)d ["mt"] : Convert.ToInt32 ((long)d ["mt"]);
			packageName = d.ContainsKey ("mp") ? (string)d ["mp"] : null;
			marketId = d.ContainsKey ("mi") ? (string)d ["mi"] : null;
			marketWebId = d.ContainsKey ("mw") ? (string)d ["mw"] : null;
			marketOtherId = d.ContainsKey ("mo") ? (string)d ["mo"] : null;
		}

		/// <summary>
		/// Writes into the caller's dictionary, so "mt", "mp", "mi", "mw" and "mo" overwrite any
		/// values already there. Null fields are left out, so reading the result back with the
		/// dictionary constructor yields the same values.
		/// </summary>
		public void export (Dictionary<string, object> d) {
			d ["mt"] = marketType;

			if (packageName != null)
				d ["mp"] = packageName;

			if (marketId != null)
				d ["mi"] = marketId;

			if (marketWebId != null)
				d ["mw"] = marketWebId;

			if (marketOtherId != null)
				d ["mo"] = marketOtherId;
		}


	}
}
