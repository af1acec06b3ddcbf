using System;
using System.Collections.Generic;

namespace NativeComm.components {
	/// <summary>
	/// Social component - Used for social sharing with Android Intent or iOS UIActivity.
	/// </summary>
	public class Social : BaseComp {

		private const int SOCIAL_SHARE = 1;

		public Social (int commId, NComm nComm) : base (commId, nComm) {
			
		}
		
		/// <summary>
		/// Send Share for given text and screenshot bounds.
		/// The screenshot offset and height/width may differ between platform types. neg/big number will be clamped to minimum/maximum offset.
		/// </summary>
		/// <param name="title">Title</param>
		/// <param name="info">Market info</param>
		/// <param name="ox">Width Offset from top</param>
		/// <param name="oy">Height offset from top</param>
		/// <param name="xLandscape">Width offset from top</param>
		/// <param name="yLandscape">Height offset from top</param>
		/// <param name="ow">Offset width for screenshot</param>
		/// <param name="oh">Offset height for screenshot</param>
		public void share (string title, MarketInfo info, int ox, int oy, int xLandscape, int yLandscape, int ow, int oh) {

			var data = new Dictionary<String, object> ();
			data ["ti"] = title;
			data ["ox"] = ox;
			data ["oy"] = oy;
			data ["oxl"] = xLandscape;
			data ["oyl"] = yLandscape;
			data ["ow"] = ow;
			data ["oh"] = oh;

			// info must not be null. Its keys share this dictionary with the share keys and do not
			// collide with them.
			info.export (data);

			// No reply callback is registered, so the outcome of the share is not reported back.
			send (SOCIAL_SHARE, 0, 0, 0, data);
		}

	}
}
