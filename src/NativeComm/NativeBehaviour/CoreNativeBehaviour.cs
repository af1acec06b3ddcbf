/*
 * A hidden Unity object that survives scene loads, turns native JSON messages into numbers and a
 * data dictionary, and passes them to NComm; it also calls NComm.onUpdate each frame.
 */
using UnityEngine;
using System.Collections.Generic;
using NativeComm;
using fastJSON;

namespace NativeComm.NativeBehaviour {
	public class CoreNativeBehaviour : MonoBehaviour {

		private static CoreNativeBehaviour instance;

		private NComm nComm;

		/// <summary>
		/// The NComm is bound only when the singleton is first found or created; later calls keep
		/// the first NComm.
		/// </summary>
		public static CoreNativeBehaviour getInstance(NComm nComm) {
			if (instance == null) {

				instance = FindObjectOfType(typeof(CoreNativeBehaviour)) as CoreNativeBehaviour;

				if (instance == null) {
					var go = new GameObject("[libCoreNativeBehaviour]");
					go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.NotEditable; 
					instance = go.AddComponent<CoreNativeBehaviour>();
				}
				instance.setNComm(nComm);
			}
			return instance;
		}

		public void setNComm(NComm nComm) {
			this.nComm = nComm;
		}

		void Awake() {
			DontDestroyOnLoad(transform.gameObject);
		}

		public void onNativeMessage(string msg) {

			Dictionary<string, object> dict = (Dictionary<string, object>) JSON.Instance.Parse(msg);

			// The keys co, c, r, a1 and a2 hold the component, command, request id and two
			// arguments; JSON numbers come back as long and are narrowed to int; a missing key
			// throws.
			nComm.onNativeMessage(System.Convert.ToInt32((long)dict["co"]), System.Convert.ToInt32((long)dict["c"]), System.Convert.ToInt32((long)dict["r"]), 
				System.Convert.ToInt32((long)dict["a1"]), System.Convert.ToInt32((long)dict["a2"]), (Dictionary<string, object>) dict["d"]);
		}

		void Update() {
			if (nComm != null) {
				nComm.onUpdate();
			}
		}
	}
}
