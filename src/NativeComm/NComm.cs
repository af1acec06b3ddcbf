/*
 * Keeps one platform-specific instance that sends commands to native code and routes native
 * replies to components, which are created on demand and keyed by component number. initInstance
 * must run before getInstance returns anything but null. The base constructor calls the subclass's
 * initListener, so platform setup runs before any subclass constructor body.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using fastJSON;
using NativeComm.components;
using NativeComm.NativeBehaviour;

namespace NativeComm {
	public abstract class NComm : NCommInterface {
		public enum Platform { iOS, Android, OSX, WSA, Other }

		public enum AVAILABLE_COMPONENTS { NC_GAME_LIB = COMP_GAME_LIB, NC_STORE = COMP_STORE, NC_SOCIAL = COMP_SOCIAL, NC_MISC = COMP_MISC, NC_ADS = COMP_ADS }

		/// <summary>
		/// The login status that GameLib hands to its login callback.
		/// </summary>
		public enum GAMES_SERVICES_LOGIN_STATUS { LOGGED_IN = BaseComp.OK, NOT_LOGGED_IN = GameLib.LOGIN_NO }

		public const int COMP_GAME_LIB = 1;
		public const int COMP_STORE = 2;
		public const int COMP_SOCIAL = 3;
		public const int COMP_MISC = 4;
		public const int COMP_ADS = 5;

		private static NComm instance;

		private CoreNativeBehaviour bh;
		private Dictionary<int, BaseComp> loadedComponents;

		/// <summary>
		/// Only the first call creates an instance; later calls return at once, even when they pass
		/// a different platform.
		/// </summary>
		public static void initInstance(Platform p) {
			if (instance != null) {
				return;
			}

			switch (p) {
			case Platform.iOS:
				instance = new iOS();
				break;
			case Platform.Android:
				instance = new Android();
				break;
			case Platform.OSX:
				instance = new OSX();
				break;
			case Platform.WSA:
				instance = new WSA();
				break;
			case Platform.Other:
				instance = new Other();
				break;
			default:
				throw new Exception("Unimplemented platform");
			}
		}

		protected abstract void initListener();

		/// <summary>
		/// Components are created on first request and cached, so each number maps to one instance;
		/// a number outside 1 to 5 throws.
		/// </summary>
		public BaseComp getComponent(int comp) {
			BaseComp c;
			if (loadedComponents.TryGetValue(comp, out c)) {
				return c;
			}

			switch (comp) {
			case COMP_GAME_LIB:
				c = new GameLib(comp, this);
				break;
			case COMP_STORE:
				c = new Store(comp, this);
				break;
			case COMP_SOCIAL:
				c = new Social(comp, this);
				break;
			case COMP_MISC:
				c = new Misc(comp, this);
				break;
			case COMP_ADS:
				c = new Ads(comp, this);
				break;
			default:
				throw new Exception("Unknown component: " + comp);
			}
			loadedComponents.Add(comp, c);
			return c;
		}

		public static NComm getInstance() {
			return instance;
		}

		protected NComm() {
			loadedComponents = new Dictionary<int, BaseComp>();

			// The dictionary is created first, so it already exists while the platform's setup
			// runs.
			initListener();
		}

		protected CoreNativeBehaviour initNativeCoreBehaviourListener() {
			if (bh == null) {
				bh = CoreNativeBehaviour.getInstance(this);
			}

			return bh;
		}

		public abstract void send(int component, int command, int reqId, int arg1, int arg2, Dictionary<string, object> data);

		/// <summary>
		/// A native reply for an unknown component number throws from getComponent instead of being
		/// ignored.
		/// </summary>
		public virtual void onNativeMessage(int component, int command, int reqId, int arg1, int arg2, Dictionary<string, object> data) {
			getComponent(component).handleCommand(command, reqId, arg1, arg2, data);
		}

		/// <summary>
		/// CoreNativeBehaviour.Update calls this every frame; it does nothing unless a subclass
		/// overrides it.
		/// </summary>
		public virtual void onUpdate() {

		}

	}
}
