/*
 * Holds only a key size constant, in bits, in an otherwise empty class.
 */
using System.Security.Cryptography;

namespace EncryptStringSample
{
    public class StringCipher
    {
        // 256bit(32byte)
        private const int Keysize = 256;
    }
}
