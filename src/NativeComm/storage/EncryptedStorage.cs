/*
 * Storage that encrypts saved JSON and decrypts loaded JSON with a password through Crypt; the
 * load triggered by the base constructor is skipped, and each constructor runs it after the
 * password is set.
 */
using WSA.util;

namespace NativeComm.storage {
	public class EncryptedStorage : Storage {
		private string password;

		public EncryptedStorage(string name, string password) : base(name) {
			this.password = password;
			base.doInit();
		}
		public EncryptedStorage(string name, string password, bool legacyMode) : base(name) {
			// Legacy mode is set on Crypt before the file is read, so it applies to decrypting it.
			Crypt.setLegacyMode(legacyMode);
			this.password = password;
			base.doInit();
		}

		// Loading is deferred until the password has been set
		protected override void doInit() {
		}

		protected override string decrypt(string s) {
			return Crypt.decrypt(s, password);
		}

		protected override string encrypt(string s) {
			return Crypt.encrypt(s, password);
		}



	}
}
