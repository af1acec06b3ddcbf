/*
 * Connects the NComm layer to a WSAStub: send forwards commands to the stub, onUpdate pumps it
 * each frame, and two static checks report handheld devices and touch support.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NativeComm {
	class WSA : NComm {
		private global::WSA.WSAStub stub;

		protected override void initListener() {
			// The behaviour's Update drives the stub's onUpdate; the stub calls back through
			// NCommInterface.onNativeMessage.
			initNativeCoreBehaviourListener();
			// The stub is only created here, so send and onUpdate need initListener to have run
			// first.
			stub = new global::WSA.WSAStub(this);
		}

		public override void send(int component, int command, int reqId, int arg1, int arg2, Dictionary<string, object> data) {
			stub.onHandleCommand(component, command, reqId, arg1, arg2, data);
		}

		public override void onUpdate() {
			stub.onUpdate();
		}

		public static bool isRunningOnPhone() {
			return SystemInfo.deviceType == DeviceType.Handheld;
		}

		public static bool isTouchCapable() {
			return Input.touchSupported;
		}
	}
}
