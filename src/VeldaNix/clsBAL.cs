using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace VeldaNix
{
    /// <summary>
    /// Log, attachment, upload and password helpers of the add-in; files live under
    /// LocalApplicationData\AlsaLia.
    /// </summary>
    public class clsBAL
    {
        private const string securityKey = "VeldaNix.ThreeHats.Credentials";

        private string AppFolder
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\AlsaLia"; }
        }

        public void WriteToLog(string text)
        {
            Directory.CreateDirectory(AppFolder);
            File.AppendAllText(AppFolder + "\\Log.txt", text + Environment.NewLine);
        }

        /// <summary>
        /// Drops the control characters that XML, and so the SOAP message, cannot carry; the HTML stays.
        /// </summary>
        public string RemoveSpecialCharacters(string text)
        {
            return Regex.Replace(text ?? string.Empty, "[\x00-\x08\x0B\x0C\x0E-\x1F]", string.Empty);
        }

        /// <summary>
        /// Saves the attachment under AlsaLia\Temp and returns its file name, or "" when it has none.
        /// </summary>
        public string GetDocumentFile(Microsoft.Office.Interop.Outlook.Attachment olAttach)
        {
            if (string.IsNullOrEmpty(olAttach.FileName))
                return string.Empty;

            Directory.CreateDirectory(AppFolder + "\\Temp");
            olAttach.SaveAsFile(AppFolder + "\\Temp\\" + olAttach.FileName);
            return olAttach.FileName;
        }

        /// <summary>
        /// Uploads the file to URL\ws\upload.php with the other arguments in the query string.
        /// </summary>
        public void SendAttachment(string url, string username, string password, string id, int documentID, int type,
            string filePath, string fileName)
        {
            string query = "?username=" + Uri.EscapeDataString(username) + "&password=" + password + "&id=" + id +
                           "&documentID=" + documentID + "&type=" + type + "&fileName=" + Uri.EscapeDataString(fileName);
            using (WebClient client = new WebClient())
                client.UploadFile(url + "\\ws\\upload.php" + query, filePath);
        }

        public string Encrypt(string toEncrypt, bool useHashing)
        {
            byte[] data = Encoding.UTF8.GetBytes(toEncrypt);
            using (ICryptoTransform encryptor = CreateCipher(useHashing).CreateEncryptor())
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
        }

        public string Decrypt(string cipherString, bool useHashing)
        {
            byte[] data = Convert.FromBase64String(cipherString);
            using (ICryptoTransform decryptor = CreateCipher(useHashing).CreateDecryptor())
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
        }

        /// <summary>
        /// Triple DES keyed by the MD5 of securityKey, or by its first 24 bytes without hashing.
        /// </summary>
        private TripleDES CreateCipher(bool useHashing)
        {
            TripleDES cipher = TripleDES.Create();
            cipher.Key = useHashing ? MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(securityKey))
                                    : Encoding.UTF8.GetBytes(securityKey.Substring(0, 24));
            cipher.Mode = CipherMode.ECB;
            cipher.Padding = PaddingMode.PKCS7;
            return cipher;
        }
    }
}
