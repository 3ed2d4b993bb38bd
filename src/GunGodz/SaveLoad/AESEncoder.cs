/*
 * Encrypts strings to bytes and back with AES in CBC mode, 256-bit key and 128-bit block. The
 * password is UTF-8 encoded and SHA-256 hashed at construction. Each call derives the key and IV
 * from that hash with PBKDF2 (Rfc2898DeriveBytes, 1000 iterations) and the fixed salt field. Both
 * methods derive them the same way, so DecodeData reverses EncodeData only for an encoder built
 * with the same password.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GunGodz.SaveLoad
{
    public class AESEncoder
    {
        private byte[] _passwordBytes;
        private byte[] _saltBytes;

        public AESEncoder(string password)
        {
            _saltBytes = new byte[]
            {
                0, 0, 0, 0, 0, 0, 0, 0, 0
            };

            _passwordBytes = Encoding.UTF8.GetBytes(password);
            _passwordBytes = SHA256.Create().ComputeHash(_passwordBytes);
        }

        public byte[] EncodeData(string decodedFileContent)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(decodedFileContent);

            using (MemoryStream ms = new MemoryStream())
            {
                using (RijndaelManaged AES = new RijndaelManaged())
                {
                    AES.KeySize = 256;
                    AES.BlockSize = 128;

                    var key = new Rfc2898DeriveBytes(_passwordBytes, _saltBytes, 1000);
                    // The key and IV come from one derivation stream in this order: 32 key bytes,
                    // then the next 16 as the IV.
                    AES.Key = key.GetBytes(AES.KeySize / 8);
                    AES.IV = key.GetBytes(AES.BlockSize / 8);

                    AES.Mode = CipherMode.CBC;

                    using (var cs = new CryptoStream(ms, AES.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytes, 0, bytes.Length);
                        // Closing the CryptoStream writes the final padded block, so the memory
                        // stream is read only after this point.
                        cs.Close();
                    }

                    bytes = ms.ToArray();
                }
            }

            return bytes;
        }

        public string DecodeData(byte[] encodedFileContent)
        {
            byte[] bytes = new byte[encodedFileContent.Length];

            using (MemoryStream ms = new MemoryStream())
            {
                using (RijndaelManaged AES = new RijndaelManaged())
                {
                    AES.KeySize = 256;
                    AES.BlockSize = 128;

                    var key = new Rfc2898DeriveBytes(_passwordBytes, _saltBytes, 1000);
                    AES.Key = key.GetBytes(AES.KeySize / 8);
                    AES.IV = key.GetBytes(AES.BlockSize / 8);

                    AES.Mode = CipherMode.CBC;

                    using (var cs = new CryptoStream(ms, AES.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(encodedFileContent, 0, encodedFileContent.Length);
                        cs.Close();
                    }

                    // Decrypted bytes are read back from the memory stream and decoded as UTF-8;
                    // input that is not valid ciphertext for this key makes the decryptor throw.
                    bytes = ms.ToArray();
                }
            }

            return Encoding.UTF8.GetString(bytes);
        }
    }
}
