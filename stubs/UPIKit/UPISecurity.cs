// Stand-in for the bank's UPI kit, which can't be had here: Decrypt alone, the only member the page calls.
// AES-128 in ECB mode with PKCS#7 padding; the key is the merchant key's 32 hex digits, the data hex text, the result UTF-8.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UPIKit
{
    public class UPISecurity
    {
        public static string Decrypt(string strData, string strKey)
        {
            using (Aes objAes = Aes.Create())
            {
                objAes.Mode = CipherMode.ECB;
                objAes.Padding = PaddingMode.PKCS7;
                objAes.Key = HexToBytes(strKey);
                byte[] arrData = HexToBytes(strData);
                return Encoding.UTF8.GetString(objAes.CreateDecryptor().TransformFinalBlock(arrData, 0, arrData.Length));
            }
        }

        private static byte[] HexToBytes(string strHex)
        {
            byte[] arrBytes = new byte[strHex.Length / 2];
            for (int i = 0; i < arrBytes.Length; i++)
            {
                arrBytes[i] = Convert.ToByte(strHex.Substring(i * 2, 2), 16);
            }
            return arrBytes;
        }
    }
}
