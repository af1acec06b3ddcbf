/*
 * Bridges messages with the native macOS side: initListener registers a callback that unpacks each
 * incoming dictionary into onNativeMessage's arguments, and send turns the data dictionary into
 * JSON before passing the command across.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using WSA.util;

namespace NativeComm {
	class OSX : NComm {

		protected override void initListener() {
			// The native side calls back with one dictionary per message, keyed as in
			// CoreNativeBehaviour.onNativeMessage.
			OSXNativeComm.initOSXListener((dict) => {
				// Each number is unboxed as long before narrowing, since unboxing a boxed long
				// straight to int throws.
				onNativeMessage(Convert.ToInt32((long)dict["co"]), Convert.ToInt32((long)dict["c"]), Convert.ToInt32((long)dict["r"]),
					Convert.ToInt32((long)dict["a1"]), Convert.ToInt32((long)dict["a2"]), (Dictionary<string, object>) dict["d"]);
			});
		}

		public override void send(int component, int command, int reqId, int arg1, int arg2, Dictionary<string, object> data) {
			// No data goes across as a null string, not as JSON.
			string jd = data == null ? null : JSON.Instance.ToJSON(data);

			OSXNativeComm.sendOSXCommand(component, command, reqId, arg1, arg2, jd);
		}

	}
}
