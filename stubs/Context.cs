// Stand-in for the AutoMate host: the context a binder is loaded and saved in, with the host's
// encryption of secrets in a step (AES-256 with an HMAC, keyed by a passphrase).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AutoMate.Plugins;

namespace AutoMate.Utilities.UI
{
    public interface IContext
    {
        ContextInfo Info { get; }
        bool IsEncrypted(string text);
        bool IsEncrypted(string text, string passphrase);
        string Encrypt(string text, string passphrase);
        string Decrypt(string text);
        string Decrypt(string text, string passphrase);
    }

    public class ContextInfo
    {
        public ActionInfo Action { get; set; }
    }

    public class BinderContext : IContext
    {
        private const string Prefix = "AM1";
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("AutoMate.Step");

        public BinderContext(ActionInfo action)
        {
            Info = new ContextInfo { Action = action };
        }

        public ContextInfo Info { get; }

        /// <summary>
        /// Whether the text has the form of an encrypted secret.
        /// </summary>
        public bool IsEncrypted(string text)
        {
            return Unpack(text) != null;
        }

        /// <summary>
        /// Whether the text is a secret encrypted with this passphrase.
        /// </summary>
        public bool IsEncrypted(string text, string passphrase)
        {
            byte[] data = Unpack(text);
            if (data == null)
                return false;
            byte[] mac = Mac(passphrase, data, data.Length - 32);
            return mac.SequenceEqual(data.Skip(data.Length - 32));
        }

        public string Encrypt(string text, string passphrase)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key(passphrase, 0);
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                byte[] body = aes.IV.Concat(cipher).ToArray();
                return Prefix + Convert.ToBase64String(body.Concat(Mac(passphrase, body, body.Length)).ToArray());
            }
        }

        /// <summary>
        /// Decrypts with the action's passphrase.
        /// </summary>
        public string Decrypt(string text)
        {
            return Decrypt(text, Info.Action.CryptPassphrase);
        }

        /// <summary>
        /// Decrypts a secret encrypted with this passphrase; any other text comes back unchanged.
        /// </summary>
        public string Decrypt(string text, string passphrase)
        {
            if (!IsEncrypted(text, passphrase))
                return text;
            byte[] data = Unpack(text);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key(passphrase, 0);
                aes.IV = data.Take(16).ToArray();
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 48);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static byte[] Unpack(string text)
        {
            if (text == null || !text.StartsWith(Prefix))
                return null;
            try
            {
                byte[] data = Convert.FromBase64String(text.Substring(Prefix.Length));
                // IV, at least one block, MAC
                return data.Length >= 64 && (data.Length - 48) % 16 == 0 ? data : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static byte[] Key(string passphrase, int part)
        {
            using (var derive = new Rfc2898DeriveBytes(passphrase ?? string.Empty, Salt, 1000))
                return derive.GetBytes(64).Skip(part * 32).Take(32).ToArray();
        }

        private static byte[] Mac(string passphrase, byte[] data, int count)
        {
            using (var hmac = new HMACSHA256(Key(passphrase, 1)))
                return hmac.ComputeHash(data, 0, count);
        }
    }
}
