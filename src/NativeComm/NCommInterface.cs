using System.Collections.Generic;

namespace NativeComm {
	/// <summary>
	/// What a native bridge (such as WSA's WSAStub) calls back with each message from the native side.
	/// </summary>
	public interface NCommInterface {
		void onNativeMessage(int component, int command, int reqId, int arg1, int arg2, Dictionary<string, object> data);
	}
}
