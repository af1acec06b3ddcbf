/*
 * Exposes the internal StringCipher's encryption, decryption and legacy-mode switch publicly,
 * passing every call straight through.
 */
using System.Security.Cryptography;

namespace WSA.util {
  public class Crypt {
    public static string encrypt( string s, string pass ) {
      return StringCipher.Encrypt( s, pass );
    }

    public static string decrypt( string s, string pass ) {
      return StringCipher.Decrypt( s, pass );
    }

    /// <summary>
    /// The mode is static, so it affects every later call.
    /// </summary>
    public static void setLegacyMode(bool mode) {
      StringCipher.setLegacyMode( mode );
    }
  }
}
