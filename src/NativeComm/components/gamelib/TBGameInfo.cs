using System;
using System.Collections.Generic;

namespace NativeComm.components.gamelib {

	/// <summary>
	/// Class containing data for a turn based match
	/// </summary>
	public class TBGameInfo {

		public readonly string id;

		public TBGameInfo(Dictionary<string, object> d) {
			// The match id is required, as onTBRespInvite checks for "i" before building one.
			id = (string)d["i"];
		}
	}
}
