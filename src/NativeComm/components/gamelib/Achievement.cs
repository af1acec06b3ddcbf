using System;
using System.Collections.Generic;

namespace NativeComm.components.gamelib {

	/// <summary>
	/// Class containing data for an Achievement
	/// </summary>
	public class Achievement {

		public readonly string id;
		public readonly int progress;

		public Achievement(Dictionary<string, object> d) {
			id = (string)d["i"];
			// The value must be boxed as a long; values beyond int range throw.
			progress = Convert.ToInt32((long)d["p"]);
		}
	}
}
