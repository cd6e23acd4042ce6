/*
 * Holds a string only in AES-encrypted form, using a key and IV drawn at random for each instance,
 * and decrypts it again on every read of Value. The key never leaves the instance, so the stored
 * bytes can be read back only through that same object. Implicit conversions let it stand in for a
 * plain string in both directions.
 */
using System.Security.Cryptography;
using System.Text;

namespace AS.Tools.Database.Common
{
    /// <summary>
    /// Encrypts data
    /// </summary>
    internal sealed class CryptoString
    {
        /// <summary>
        /// One shared random source fills the key and IV of every instance.
        /// </summary>
        private static readonly RNGCryptoServiceProvider kRandom = new RNGCryptoServiceProvider();

        private readonly byte[] m_key;
        private readonly byte[] m_vector;
        private readonly byte[] m_value;

        #region props

        public string Value
        {
            get
            {
                return Decrypt(m_value);
            }
        }

        public bool HasValue
        {
            get { return m_value != null; }
        }

        #endregion

        #region c'tors

        /// <summary>
        /// The parameterless form leaves m_value null, so HasValue is false and Value returns null.
        /// </summary>
        public CryptoString()
        {
            byte[] key = new byte[32];
            kRandom.GetBytes(key);
            m_key = key;

            byte[] vector = new byte[16];
            kRandom.GetBytes(vector);
            m_vector = vector;
        }

        /// <summary>
        /// Runs this() first so that the key and IV exist before Encrypt uses them.
        /// </summary>
        public CryptoString(string value) : this()
        {
            m_value = Encrypt(value);
        }
        

        #endregion

        #region methods

        private byte[] Encrypt(string a_string)
        {
            // A null input stays null rather than being encrypted, which keeps HasValue false.
            if (a_string == null)
                return null;

            using (var aesProvider = new AesCryptoServiceProvider())
            {
                aesProvider.KeySize = 128;
                aesProvider.BlockSize = 128;
                aesProvider.Key = m_key;
                aesProvider.IV = m_vector;

                byte[] textBytes = UTF8Encoding.UTF8.GetBytes(a_string);
                using (ICryptoTransform encryptor = aesProvider.CreateEncryptor())
                {
                    // TransformFinalBlock pads the last block, so a 5-byte UTF-8 string yields 16
                    // cipher bytes.
                    return encryptor.TransformFinalBlock(textBytes, 0, textBytes.Length);
                }
            }
        }

        private string Decrypt(byte[] input)
        {
            if(input == null)
            {
                return null;
            }

            try
            {
                using (var aesProvider = new AesCryptoServiceProvider())
                {
                    aesProvider.KeySize = 128;
                    aesProvider.BlockSize = 128;
                    aesProvider.Key = m_key;
                    aesProvider.IV = m_vector;

                    using (ICryptoTransform decryptor = aesProvider.CreateDecryptor())
                    {
                        byte[] decrypted = decryptor.TransformFinalBlock(input, 0, input.Length);
                        return UTF8Encoding.UTF8.GetString(decrypted);
                    }
                }
            }
            catch
            {
                // Any decryption failure is swallowed and reported as null, which is the same
                // result as having no value.
                return null;
            }
        }
        #endregion

        #region overloads
        public override string ToString()
        {
            return Value;
        }

        public static implicit operator string(CryptoString text)
        {
            return  text?.Value;
        }

        /// <summary>
        /// Each conversion from a string builds a new instance with its own fresh key and IV.
        /// </summary>
        public static implicit operator CryptoString(string text)
        {
            return new CryptoString(text);
        }
        #endregion

    }
}
