// Stand-in for the UpwardBlowfish COM component's interop assembly (Interop.UpwardBlowfish):
// class UpwardBlowfish.UpBlowfishClass with the members the project calls. The cipher is
// BouncyCastle's Blowfish; the encrypted text is written as hexadecimal.
using System;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace UpwardBlowfish
{
    public class UpBlowfishClass
    {
        private string Key = "";

        public void UpSetBlowfishKey(string NewKey)
        {
            Key = NewKey;
        }

        // a blank key means the key set before
        public string UpEncryptBlowfish(string Text, string NewKey)
        {
            if (!string.IsNullOrEmpty(NewKey)) Key = NewKey;
            if (string.IsNullOrEmpty(Text)) return "";
            byte[] Data = Process(true, Encoding.UTF8.GetBytes(Text));
            return BitConverter.ToString(Data).Replace("-", "");
        }

        // text that does not decrypt with the key gives ""
        public string UpDecryptBlowfish(string Text, string NewKey)
        {
            if (!string.IsNullOrEmpty(NewKey)) Key = NewKey;
            if (string.IsNullOrEmpty(Text)) return "";
            try
            {
                Text = Text.Trim();
                byte[] Data = new byte[Text.Length / 2];
                for (int i = 0; i < Data.Length; i++) Data[i] = Convert.ToByte(Text.Substring(i * 2, 2), 16);
                return new UTF8Encoding(false, true).GetString(Process(false, Data));
            }
            catch (Exception)
            {
                return "";
            }
        }

        private byte[] Process(bool ForEncryption, byte[] Data)
        {
            PaddedBufferedBlockCipher Cipher = new PaddedBufferedBlockCipher(new BlowfishEngine(), new Pkcs7Padding());
            Cipher.Init(ForEncryption, new KeyParameter(Encoding.UTF8.GetBytes(Key)));
            return Cipher.DoFinal(Data);
        }
    }
}
