/*
 * Answers some commands itself with fixed sample data, feeding each reply straight back through
 * onNativeMessage so that components receive it as if native code had sent it.
 */
using System.Collections.Generic;
using fastJSON;

namespace NativeComm {
	class Other : NComm {


		protected override void initListener() {
		}

		/// <summary>
		/// Replies are synchronous: the component's handler runs inside this send call. Commands
		/// that are not listed here get no reply at all.
		/// </summary>
		public override void send(int component, int command, int reqId, int arg1, int arg2, Dictionary<string, object> data) {
			switch (component) {
			case COMP_GAME_LIB:
				// Command 1 gets reply 1 with arg1 set to 1 and a user record under keys i and n;
				// the request id is sent as 0.
				if (command == 1) {
					Dictionary<string, object> d = new Dictionary<string, object>();
					d["i"] = "asd";
					d["n"] = "USER NAMEN";
					onNativeMessage(COMP_GAME_LIB, 1, 0, 1, 0, d);
				}
				break;
			case COMP_STORE:
				switch (command) {
				// Command 4 is answered with command 3 and one product record holding id, price,
				// title and description under i, p, t and d.
				case 4: {
					Dictionary<string, object> d = new Dictionary<string, object>();
					d["i"] = "com.gallenia.verto.noads";
					d["p"] = "99.99 Evra";
					d["t"] = "Remove Ads";
					d["d"] = "Test product description";

					onNativeMessage(COMP_STORE, 3, reqId, 1, 0, d);
					break;
				}
				case 7: {
					onNativeMessage(COMP_STORE, 4, reqId, 1, 0, null);
					break;
				}
				case 8:
					onNativeMessage(COMP_STORE, 5, reqId, 1, 0, null);
					break;
				// Command 9 is answered with command 6 and a list of four product records under
				// key l, each using the same keys as the single record.
				case 9: {
					Dictionary<string, object> d = new Dictionary<string, object>();

					List<object> l = new List<object>();
					d["l"] = l;


					Dictionary<string, object> e = new Dictionary<string, object>();
					e["p"] = "100 Evra";
					e["i"] = "com.gallenia.verto.stars_200";
					e["t"] = "100 Apples";
					e["d"] = "desc";
					l.Add(e);
					e = new Dictionary<string, object>();
					e["p"] = "200 Evra";
					e["i"] = "com.gallenia.verto.stars_700";
					e["t"] = "200 Apples";
					e["d"] = "desc 2";
					l.Add(e);
					e = new Dictionary<string, object>();
					e["p"] = "300 Evra";
					e["i"] = "com.gallenia.verto.stars_1600";
					e["t"] = "300 Apples";
					e["d"] = "desc 3";
					l.Add(e);
					e = new Dictionary<string, object>();
					e["p"] = "800 Evra";
					e["i"] = "com.gallenia.verto.stars_3000";
					e["t"] = "300 Apples";
					e["d"] = "desc 3";
					l.Add(e);

					onNativeMessage(COMP_STORE, 6, reqId, 1, 0, d);
					break;
				}
				}
				break;
			case COMP_MISC:
				switch (command) {
				case 3:
					onNativeMessage(COMP_MISC, 4, reqId, 0, 0, null);
					break;
				case 4:
					// Command 4 is answered with command 5, with both arguments set to 2.
					onNativeMessage(COMP_MISC, 5, reqId, 2, 2, null);
					break;
				case 6: {
					Dictionary<string, object> d = new Dictionary<string, object>();
					d["v"] = "$BONR";
					onNativeMessage(COMP_MISC, 6, reqId, 0, 0, d);
					break;
				}
				}
				break;
			}
		}
	}
}
