namespace NativeComm.components.store {
	/// <summary>
	/// A product asked for from the store, with data that the caller gets back on the product.
	/// </summary>
	public class StoreProductRequestInfo {
		public readonly int productType;
		public readonly string productId;
		public readonly object userData;

		public StoreProductRequestInfo(int productType, string productId, object userData) {
			this.productType = productType;
			this.productId = productId;
			this.userData = userData;
		}
	}
}
