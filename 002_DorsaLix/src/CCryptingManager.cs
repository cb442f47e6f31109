using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using DaldaTor;

namespace DorsaLix
{
    class CCryptingManager
    {
        #region Datamembers

        private string _userKey = "<user-key-placeholder>";
        private byte[] _secretKeyDes = new byte[8];
        private byte[] _secretIvDes = new byte[8];
        private byte[] _secretKeyAes = new byte[32];
        private byte[] _secretIvAes = new byte[16];

        #endregion

        #region Constructors

        public CCryptingManager()
        {
            GenerateKey();
        }

        public CCryptingManager(String userKey)
        {
            // A null user key keeps the default key rather than failing.
            if (userKey != null)
                _userKey = userKey;
            // The bool from GenerateKey is not checked here; a failure is only logged.
            GenerateKey();
        }

        #endregion

        #region Key-Methods

        ///<summary>
        ///This method geneartes the necessary keys and
        /// Initialization vectors
        ///</summary>
        ///<Returnvalue>
        ///If an error occurs the function returns false
        ///</Returnvalue>
        private bool GenerateKey()
        {
            try
            {
                //convert string to byte array
                byte[] key = Encoding.UTF8.GetBytes(_userKey);
                SHA1CryptoServiceProvider sha1Hasher = 
                    new SHA1CryptoServiceProvider();
                //hash the user key
                byte[] texthash = sha1Hasher.ComputeHash(key);

                //build the key for DES
                for (int i = 0;i < 8;++i)
                {
                    // SHA1 yields 20 bytes, and only the first 8 are copied; the same 8 bytes seed
                    // both the DES and the AES key.
                    this._secretKeyDes[i] = texthash[i];
                    this._secretKeyAes[i] = texthash[i];
                }
                //build the Iv for DES
                for (int i = 7;i >= 0;i--)
                {
                    // The IV is those same 8 hash bytes reversed: hash bytes h0..h7 become IV
                    // bytes h7..h0.
                    this._secretIvDes[7 - i] = texthash[i];
                    this._secretIvAes[7 - i] = texthash[i];
                }
                return true;
            }
            catch (Exception e)
            {
                CLogger.Error(e);
                return false;
            }

        }

        #endregion

        #region Crypting-Methods

        ///<summary>
        ///This method encrypts a speciefic text via Rijndael
        ///Advanced Encryption Standard
        ///</summary>
        ///<param name="text">The string to be encrypted</param>
        ///<returns>The encrypted string</returns>
        public String CryptAes(String text)
        {
            AesManaged aesManaged = new AesManaged();
            ICryptoTransform encryptor = aesManaged.CreateEncryptor(
                _secretKeyAes, _secretIvAes);

            //variable for the encrypted string
            String encryptedString = string.Empty;

            //convert string to byte array
            byte[] source = Encoding.UTF8.GetBytes(text.ToCharArray());

            //create a memory stream
            MemoryStream memoryStream = new MemoryStream();
            //create crypto stream(memory stream, encryption algorithm, 
            //stream mode)
            CryptoStream cryptoStream = new CryptoStream(memoryStream, 
                encryptor, CryptoStreamMode.Write);

            //write data to cryptostream
            cryptoStream.Write(source, 0, source.Length);
            // Padding is written only on the final block, so without this call the output would
            // lack its last block and could not be decrypted.
            cryptoStream.FlushFinalBlock();

            //read data from memory stream(to string)
            encryptedString = Convert.ToBase64String(memoryStream.ToArray());

            //close streams
            memoryStream.Close();
            cryptoStream.Close();

            return encryptedString;
        }


        ///<summary>
        ///This method encrypts a speciefic text via DES
        ///</summary>
        ///<param name="text">The string to be encrypted</param>
        ///<returns>The encrypted string</returns>
        public String CryptDes(String text)
        {
            //create object that supports DES (service provider)
            DESCryptoServiceProvider desProvider = 
                new DESCryptoServiceProvider();
            //create Encryptor obj(Key, InitializationVector)
            ICryptoTransform encryptor = 
                desProvider.CreateEncryptor(_secretKeyDes, _secretIvDes);

            //variable for the encrypted string
            String encryptedString = string.Empty;

            //convert string to byte array
            byte[] buffer = Encoding.UTF8.GetBytes(text);

            //create a memory stream
            MemoryStream memoryStream = new MemoryStream();
            //create crypto stream(memory stream, encryption algorithm, 
            //stream mode)
            CryptoStream cryptoStream = new CryptoStream(memoryStream, 
                encryptor, CryptoStreamMode.Write);

            //write data to cryptostream
            cryptoStream.Write(buffer, 0, buffer.Length);
            // Without this the final padded 8-byte block is never written; an empty text encrypts
            // to 8 bytes, which is 12 Base64 characters.
            cryptoStream.FlushFinalBlock();

            //read data from memory stream(to string)
            encryptedString =
                Convert.ToBase64String(memoryStream.ToArray());

            //close streams
            memoryStream.Close();
            cryptoStream.Close();

            return encryptedString;

        }

        ///<summary>
        ///This method decrypts a specific string that has been
        ///encrypted using Rijndael Advances Encryption Standard
        ///</summary>
        ///<param name="text">The string to be decrypted</param>
        ///<returns>The decrypted string</returns>
        public String UncryptAes(String text)
        {
            try
            {
                //create object that supports Advanced Encryption Standard
                AesManaged aesManaged = new AesManaged();
                //create Decryptor obj(Key, InitializationVector)
                ICryptoTransform decryptor = 
                    aesManaged.CreateDecryptor(_secretKeyAes, _secretIvAes);
                // Null or empty input is returned unchanged, before any Base64 decoding.
                if (String.IsNullOrEmpty(text))
                    return text;
                //convert string to byte array
                byte[] source = Convert.FromBase64String(text);
                // The plaintext is never longer than the ciphertext, so this buffer is large
                // enough. Bytes beyond the decrypted length stay zero: 16 source bytes holding
                // "abc" leave 13 zero bytes.
                byte[] target = new byte[source.Length];

                //create a memory stream
                MemoryStream memoryStream = new MemoryStream(source);
                //create crypto stream(memory stream, encryption algorithm, 
                //stream mode)
                CryptoStream cryptoStream = new CryptoStream(memoryStream, 
                    decryptor, CryptoStreamMode.Read);

                //read data from cryptostream
                cryptoStream.Read(target, 0, target.Length);

                //close streams
                memoryStream.Close();
                cryptoStream.Close();

                //convert byte array to string
                String sData = Encoding.UTF8.GetString(target, 0, 
                    target.Length);
                // Every NUL character is dropped, including any that were part of the original
                // text, not only the zero tail of the buffer.
                string outstring = "";
                //get rid of the trailing 00s from teh encrypted string
                foreach (char c in sData)
                    if (c != 0)
                        outstring += c.ToString();
                return outstring;
            }
            catch (Exception e)
            {
                // Invalid Base64 or a wrong key lands here; the input is returned as is, so
                // callers get the ciphertext back instead of an error.
                CLogger.Error(e);
                return text;
            }
        }

        ///<summary>
        ///This method decrypts a specific string that has been
        ///encrypted using DES
        ///</summary>
        ///<param name="text">The string to be decrypted</param>
        ///<returns>The decrypted string</returns>
        public String UncryptDes(String text)
        {
            try
            {
                //create object that supports DES
                DESCryptoServiceProvider desProvider = 
                    new DESCryptoServiceProvider();
                //create Decryptor obj(Key, InitializationVector)
                ICryptoTransform decryptor = desProvider.CreateDecryptor(
                    this._secretKeyDes, this._secretIvDes);
                if (String.IsNullOrEmpty(text))
                    return text;
                //convert string to byte array
                byte[] source = Convert.FromBase64String(text);
                // This is sized like the AES buffer, and the unused tail is again zero-filled and
                // stripped below.
                byte[] target = new byte[source.Length];

                //create a memory stream
                MemoryStream memoryStream = new MemoryStream(source);
                //create crypto stream(memory stream, encryption algorithm, 
                //stream mode)
                CryptoStream cryptoStream = new CryptoStream(memoryStream, 
                    decryptor, CryptoStreamMode.Read);

                //read data from cryptostream
                cryptoStream.Read(target, 0, target.Length);

                //close streams
                memoryStream.Close();
                cryptoStream.Close();

                //convert byte array to string
                String sData = Encoding.UTF8.GetString(target);
                string outstring = "";
                //get rid of the trailing 00s from teh encrypted string
                foreach (char c in sData)
                    if (c != 0)
                        outstring += c.ToString();
                return outstring;
            }
            catch (Exception e)
            {
                // As with AES, a failed decryption returns the Base64 input unchanged.
                CLogger.Error(e);
                return text;
            }
        }




        #endregion
    }
}
