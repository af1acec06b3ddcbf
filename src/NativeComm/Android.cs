/*
 * Forwards outgoing commands to a Java class through Unity's AndroidJavaClass, which is found and
 * created by reflection at startup; incoming replies arrive through the shared
 * CoreNativeBehaviour.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using fastJSON;
using WSA.util;

namespace NativeComm {
	class Android : NComm {
		private object aNative;
		private MethodInfo csInfo;

		protected override void initListener() {
			initNativeCoreBehaviourListener();

			Type t = Type.GetType("UnityEngine.AndroidJavaClass,UnityEngine");
			csInfo = AndroidNativeComm.getCallStaticMethod(t);

			try {
				// If creating the Java class object throws, aNative stays null and send then drops
				// every message.
				aNative = Activator.CreateInstance(t, new object[] { "com.gallenia.anative.ANative" });
			} catch(Exception) {

			}
		}

		public override void send(int component, int command, int reqId, int arg1, int arg2, Dictionary<string, object> data) {
			if (aNative == null) {
				return;
			}

			string jd = data == null ? null : JSON.Instance.ToJSON(data);

			csInfo.Invoke(aNative, new object[] { "onMessage", new object[] { component, command, reqId, arg1, arg2, jd } });
		}
	}
}
