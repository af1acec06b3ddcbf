using System;
using System.Collections.Generic;

namespace NativeComm.components.gamelib {
	/// <summary>
	/// Class containing data that represents a game user
	/// </summary>
	public class UserInfo {

		public readonly string id;
		public readonly string name;
		public readonly byte[] photo;

		public UserInfo(Dictionary<string, object> data) {
			id = (string) data["i"];
			name = (string) data["n"];
			// The photo is optional and sent as Base64. Without the key it stays null, and
			// malformed text throws.
			if(data.ContainsKey("p")) photo = Convert.FromBase64String((string)data["p"]);
		}

		public UserInfo(string id) {
			this.id = id;
		}
	}
}
