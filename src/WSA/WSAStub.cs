/*
 * Accepts a command interface, incoming commands and update calls, and does nothing with any of
 * them.
 */
using System.Collections.Generic;

using WSA.util;

namespace WSA {
	public class WSAStub	{
    public WSAStub( object commInt ) {
		}

    public void onHandleCommand(int component, int command, int reqId, int arg1, int arg2, Dictionary<string,object> data) {}
    public void onUpdate() {}
	}
}
