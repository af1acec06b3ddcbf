/*
 * Builds a store transaction from a dictionary with single-letter keys, reading its state through
 * BaseComp.getIntKey.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NativeComm.components.store {
	public class StoreTransaction {
		public const int STATE_OK = 1;
		public const int STATE_ERROR = 2;
		public const int STATE_RESTORED = 3;
		
		public readonly string productId;
		public readonly int state;
		public readonly string containerId;

		public StoreTransaction(Dictionary<string, object> data) {
			state = BaseComp.getIntKey(data, "s");
			// On the error state, "i" and "c" are optional and stay null if absent; otherwise both
			// must be present, or the indexer throws KeyNotFoundException.
			if (state == StoreTransaction.STATE_ERROR) {
				if(data.ContainsKey("i")) productId = (string)data["i"];
				if(data.ContainsKey("c")) containerId = (string)data["c"];
			}
			else {
				productId = (string)data["i"];
				containerId = (string)data["c"];	
			}
		}
	}
}
