/*
 * Sends commands to native iOS code through iOSNativeComm, turning the data into JSON or passing
 * null when there is none; replies arrive through CoreNativeBehaviour.
 */
using System.Collections.Generic;
using fastJSON;
using WSA.util;

namespace NativeComm {
	class iOS : NComm {

		protected override void initListener() {
			initNativeCoreBehaviourListener();
		}

		public override void send(int component, int command, int reqId, int arg1, int arg2, Dictionary<string, object> data) {
			string jd = data == null ? null : JSON.Instance.ToJSON(data);

			iOSNativeComm.sendiOSCommand(component, command, reqId, arg1, arg2, jd);
		}

	}
}
