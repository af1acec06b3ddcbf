using System;
using System.Collections.Generic;
using fastJSON;
using WSA.util;

namespace NativeComm.storage {
	public class Storage {

		private readonly BGTask task;
		/// <summary>
		/// Static, so the counter is shared by every Storage instance.
		/// </summary>
		private static uint version = 0;
		private Dictionary<string, object> data;

		public Storage(string name) {
			task = new BGTask(UnityEngine.Application.persistentDataPath + "/st_", name);
			doInit();
		}

		// * Put an item - number/string/bool/List/Dictionary [Objects not allowed]
		public Storage set(string key, object value) {
			data[key] = value;
			return this;
		}

		// * Get an item - number/string/bool
		public object get(string key, object def) {
			object o;
			if (data.TryGetValue(key, out o)) {
				return o;
			}
			return def;
		}

		// * Get an item as T - numbers parsed from JSON are converted to T
		public T get<T>(string key, T def) {
			object o = get(key, (object) def);
			if (o == null || o is T) {
				return (T)o;
			}
			return (T)Convert.ChangeType(o, typeof(T));
		}

		// Can convert to short and int
		public int get(string key, int def) {
			// Numbers parsed from JSON come back as long, while values set directly stay int. A
			// long outside int range makes Convert throw OverflowException.
			object o = get(key, (object) def);
			if (o is long) {
				return Convert.ToInt32((long)o);
			}
			return (int)o;
		}
		// Helper
		public long get(string key, long def) {
			// Values set directly may be int, while numbers parsed from JSON come back as long.
			object o = get(key, (object) def);
			if (o is int) {
				return (int)o;
			}
			return (long)o;
		}
		// Helper
		public bool get(string key, bool def) {
			return (bool)get(key, (object) def);
		}

		// * Commit to json file
		public void commit() {
			try {
				version++;
				uint v = version;

				// This snapshot keeps later set calls from changing what the background task
				// writes. It is shallow, so nested lists and dictionaries are still shared.
				Dictionary<string, object> copy = new Dictionary<string, object>(data);

				BGTask.Run(() => {
					String stringData = JSON.Instance.ToJSON(copy);

					if (stringData == null) {
						return;
					}

					try {
						commitInternal(v, stringData);
					} catch(Exception e) {
						// A save that fails is logged; the next commit writes the whole storage again.
						UnityEngine.Debug.LogException(e);
					}
				});

			} catch(Exception) {
			}
		}

		private void commitInternal(uint v, String stringData) {
			stringData = encrypt(stringData);

			task.saveFileData(v, stringData);
		}

		// * Subclasses
		protected virtual void doInit() {
			init();
		}

		private void init() {
			// Guards against reloading over in-memory changes if init runs again.
			if (data != null) {
				return;
			}

			try {
				string stringData = task.readFileData();

				if (stringData != null) {
					stringData = decrypt(stringData);
				}

				if (stringData != null) {
					data = (Dictionary<string, object>)JSON.Instance.Parse(stringData);
				}

			} catch(Exception) {
				// The storage then starts empty. A file with data that could not be read, decrypted
				// or parsed is kept aside first, so that the next commit does not lose it.
				task.keepUnreadFile();
			}

			if (data == null) {
				data = new Dictionary<string, object>();
			}
		}

		protected virtual string decrypt(string s) {
			return s;
		}

		protected virtual string encrypt(string s) {
			return s;
		}


	}
}
