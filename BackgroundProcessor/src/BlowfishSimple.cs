using System;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace BackgroundProcessor
{
    /// <summary>
    /// Blowfish encryption of text with a text key. Encrypt gives printable (Base64) text and
    /// Decrypt takes it back; "" stays "", and text that does not decrypt with the key gives "".
    /// </summary>
    public class BlowfishSimple
    {
        public const string ClassName = "BlowfishSimple";

        private byte[] Key = null;

        public BlowfishSimple(string EncryptionKey)
        {
            Key = Encoding.UTF8.GetBytes(EncryptionKey == null ? "" : EncryptionKey);
        }

        public string Encrypt(string PlainText)
        {
            if (string.IsNullOrEmpty(PlainText)) return "";
            return Convert.ToBase64String(Process(true, Encoding.UTF8.GetBytes(PlainText)));
        }

        public string Decrypt(string CipherText)
        {
            if (string.IsNullOrEmpty(CipherText)) return "";
            try
            {
                byte[] PlainBytes = Process(false, Convert.FromBase64String(CipherText.Trim()));
                return new UTF8Encoding(false, true).GetString(PlainBytes);
            }
            catch (Exception)
            {
                return "";
            }
        }

        private byte[] Process(bool ForEncryption, byte[] Data)
        {
            PaddedBufferedBlockCipher Cipher = new PaddedBufferedBlockCipher(new BlowfishEngine(), new Pkcs7Padding());
            Cipher.Init(ForEncryption, new KeyParameter(Key));
            return Cipher.DoFinal(Data);
        }
    }
}
