/*
 * Reversibly transforms a string one character at a time, shifting each character by an amount
 * that depends on its 1-based position and the string's length. Encrypt subtracts (length −
 * position) × 3, adds position × 2 and doubles the result. Decrypt halves the value, applies the
 * opposite shifts and maps the result back through code page 1252.
 */
namespace VersionLog
{
    using System;
    using System.Text;

    # region Enums

    public enum Execute
    {
        Scalar,
        NonQuery,
        Reader
    }

    public enum DeviceType
    {
        System,
        Android,
        Esperer,
        IOS
    }

    /// <summary>
    /// Chooses which branch GetSetStatus runs.
    /// </summary>
    public enum CipherMode
    {
        Decrypt,
        Encrypt
    }

    //Cryptographic Mode
    public enum CryptograhicMode
    {
        Decrypt,
        Encrypt
    }

    #endregion Enums

    public class GetCipher
    {
        /// <summary>
        /// Gets the set status.
        /// </summary>
        /// <param name="stringToProcess">The string to process.</param>
        /// <param name="processMode">The process mode.</param>
        /// <returns></returns>
        public static string GetSetStatus(string stringToProcess, CipherMode processMode)
        {
            string cipherString = string.Empty;
            try
            {
                // Decrypt casts each result to a byte, which wraps values modulo 256, before this
                // single-byte code page turns it back into a character.
                Encoding inputEncoding = Encoding.GetEncoding(1252);
                switch (processMode)
                {
                    case CipherMode.Decrypt:
                        for (int i = 0; i < stringToProcess.Length; i++)
                        {
                            // Integer division by 2 undoes Encrypt's doubling, since encrypted
                            // codes are even. Example for a two-character string: 'A' (65) at
                            // index 0 encrypts to (65 − 3 + 2) × 2 = 128, and 128 / 2 + 3 − 2
                            // gives back 65.
                            cipherString += inputEncoding.GetString(new byte[] 
                            { 
                                (byte)((stringToProcess[i] / 2) + ((stringToProcess.Length - (i + 1)) * 3) - ((i + 1) * 2)) 
                            });
                        }
                        break;

                    case CipherMode.Encrypt:
                        for (int i = 0; i < stringToProcess.Length; i++)
                        {
                            Char originalChar = (char)
                                (((stringToProcess[i] - ((stringToProcess.Length - (i + 1)) * 3) + ((i + 1) * 2)) * 2));

                            cipherString += (originalChar).ToString();
                        }
                        break;
                }
                return cipherString;
            }
            catch (Exception ex)
            {
                // Any failure, such as a null input reaching Length, is rethrown as a new
                // Exception that carries the original as its inner exception.
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
