/*
 * Base for components that talk over an NComm channel under a fixed commId. The send overloads
 * forward a command, request id, two ints and optional data, and subclasses override handleCommand
 * to take replies. addCallbacks stores values under an incrementing request id. getCallback reads
 * one by index but removes the whole entry, so a request's callbacks can be read only once.
 */
using System;
using System.Collections.Generic;

namespace NativeComm.components
{
	public abstract class BaseComp
	{
		public const int OK = 1;
		public const int ERROR = 2;

		private NComm nComm;
		private readonly int commId;
		private int requestCount;
		private Dictionary<int, Object[]> callbacks;

		public BaseComp(int commId, NComm nComm) {
			this.commId = commId;
			this.nComm = nComm;
			callbacks = new Dictionary<int, Object[]>();
		}

		public static int getIntKey(Dictionary<String, Object> data, String key) {
			if (data[key] is int) {
				return (int) data[key];
			} else {
				// Non-int values are unboxed as long, and Convert.ToInt32 throws OverflowException
				// if that long is outside the int range.
				return Convert.ToInt32((long) data[key]);
			}
		}

		virtual public void handleCommand(Int32 command, Int32 reqId, Int32 arg1, Int32 arg2, Dictionary<String, Object> data) {
			
		}

		protected Int32 addCallbacks(params Object[] values) {
			requestCount++;
			callbacks.Add(requestCount, values);
			return requestCount;
		}

		private Object[] getCallbacks(Int32 reqId) {
			var d = callbacks[reqId];
			callbacks.Remove(reqId);
			return d;
		}

		protected T getCallback<T>(Int32 reqId, Int32 index) {
			return (T)this.getCallbacks(reqId)[index];
		}

		protected void send(Int32 command, Int32 reqId) {
			this.send(command, reqId, 0, 0, null);
		}

		protected void send(Int32 command, Int32 reqId, Dictionary<String, Object> data) {
			this.send(command, reqId, 0, 0, data);
		}

		protected void send(Int32 command, Int32 reqId, Int32 arg1, Int32 arg2, Dictionary<String, Object> data) {
			nComm.send(commId, command, reqId, arg1, arg2, data);
		}
	}
}
