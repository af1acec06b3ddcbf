using System.Collections.Generic;

namespace NativeComm.components.store {
	/// <summary>
	/// A product as the store describes it.
	/// </summary>
	public class StoreProduct {
		public readonly string productId;
		public readonly string price;
		public readonly string title;
		public readonly string description;

		/// <summary>
		/// Set from the request's userData when the product is delivered.
		/// </summary>
		public object userData;

		public StoreProduct(Dictionary<string, object> data) {
			productId = (string)data["i"];
			price = (string)data["p"];
			title = (string)data["t"];
			description = (string)data["d"];
		}
	}
}
