/*
 * Encrypts and decrypts strings with a key derived from a passphrase, returning and taking Base64
 * text. Both directions derive a key of keysize/8 bytes and use the same fixed IV. The static
 * legacy flag selects both the cipher class and the key derivation. A text can only be decrypted
 * in the mode it was encrypted with.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace WSA.util {

  internal class StringCipher
  {
    // This constant is used to determine the keysize of the encryption algorithm in bits.
    // We divide this by 8 within the code below to get the equivalent number of bytes.
    private const int keysize = 256;
    /// <summary>
    /// Static and unsynchronized; changing it affects every later call on every thread.
    /// </summary>
    private static bool legacyMode = false;

    private static readonly byte[] initVectorBytes = Encoding.UTF8.GetBytes("IV_PLACEHOLDER16");
    private static readonly byte[] salt = new byte[] { 
                                                        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                                                      };
    /// <summary>
    /// Caches for the legacy types, resolved by name from mscorlib on first use.
    /// </summary>
    static Type symAlg = null;
    static Type deriveBytes = null;

    public static string Encrypt(string plainText, string passPhrase)
    {
        byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
        DeriveBytes password = getDeriveBytes( passPhrase );

        // 256 / 8 gives a 32-byte key.
        byte[] keyBytes = password.GetBytes(keysize / 8);
        using( SymmetricAlgorithm symmetricKey = getSymmetricAlgorithm() )
        {
            using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes))
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                        // Writes the final padded block; without it the last partial block would
                        // be missing from the stream.
                        cryptoStream.FlushFinalBlock();
                        byte[] cipherTextBytes = memoryStream.ToArray();
                        return Convert.ToBase64String(cipherTextBytes);
                    }
                }
            }
        }
    }

    public static void setLegacyMode(bool mode) {
      legacyMode = mode;
    }

    public static string Decrypt(string cipherText, string passPhrase)
    {
      byte[] cipherTextBytes = Convert.FromBase64String(cipherText);
      DeriveBytes password = getDeriveBytes( passPhrase );

      byte[] keyBytes = password.GetBytes(keysize / 8);
      using (SymmetricAlgorithm symmetricKey = getSymmetricAlgorithm())
      {
        using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes))
        {
          using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
          {
            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
            {
              // Decrypted plaintext is never longer than its ciphertext, so a buffer of the
              // ciphertext's length always fits it.
              byte[] plainTextBytes = new byte[cipherTextBytes.Length];
              // With throwOnEndOfStream false this reads until the stream ends and returns the
              // real count; for example, 32 ciphertext bytes holding 20 plaintext bytes give a
              // count of 20.
              int decryptedByteCount = cryptoStream.ReadAtLeast(plainTextBytes, plainTextBytes.Length, false);
              return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
            }
          }
        }
      }
    }

    private static SymmetricAlgorithm getSymmetricAlgorithm() {
      if ( legacyMode ) {
        if ( symAlg == null)
          symAlg =  Type.GetType("System.Security.Cryptography.RijndaelManaged,mscorlib");

        // If the type name cannot be resolved, symAlg stays null and CreateInstance throws.
        return (SymmetricAlgorithm) Activator.CreateInstance( symAlg );
      }
      else
        return new AesManaged();
    }

    private static DeriveBytes getDeriveBytes( string pass ) {
      if ( legacyMode ) {
        if( deriveBytes == null )
          deriveBytes = Type.GetType("System.Security.Cryptography.PasswordDeriveBytes,mscorlib");

        // Legacy derivation passes a null salt, so its key depends on the passphrase alone.
        return (DeriveBytes)Activator.CreateInstance( deriveBytes, new object[] {pass, null } );
      }
      else
        return new Rfc2898DeriveBytes( pass, salt );
    }
  }
}
