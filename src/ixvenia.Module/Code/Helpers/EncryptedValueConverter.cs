/*
 * XPO value converter that stores values of type T as Base64 strings of AES ciphertext. On write,
 * it turns the value into invariant text through T's TypeConverter, encrypts it with a fresh IV
 * under a key hashed once from configuration, and stores the IV followed by the ciphertext. On
 * read, it splits the first 16 bytes back off as the IV and reverses each step.
 */
using DevExpress.Xpo.Metadata;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ixvenia.Module.Code.Helpers
{
    public class EncryptedValueConverter<T> : ValueConverter
    {
        // The key comes from the program's settings (appSettings "encryptedValues_Key"), the same on the server and the client.
        static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["encryptedValues_Key"]
            ?? throw new ConfigurationErrorsException("Der Schlüssel für verschlüsselte Werte fehlt (appSettings: encryptedValues_Key).")));

        /// <summary>
        /// The database column holds strings whatever T is.
        /// </summary>
        public override Type StorageType => typeof(string);

        public override object ConvertToStorageType(object value)
        {
            if (value == null) return null;
            byte[] plain = Encoding.UTF8.GetBytes(TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value));
            using Aes aes = Aes.Create();
            aes.Key = Key;
            using ICryptoTransform encryptor = aes.CreateEncryptor();
            // Aes.Create supplies a new random IV each time, so equal values produce different
            // stored strings. Example: a 5-byte plaintext pads to one 16-byte block, and with the
            // 16-byte IV that makes 32 bytes, or 44 Base64 characters.
            return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(plain, 0, plain.Length)).ToArray());
        }

        public override object ConvertFromStorageType(object value)
        {
            // Null, non-string and empty stored values read back as default(T), for example 0 for
            // int, which matches the null that ConvertToStorageType writes for a null value.
            if (value is not string text || text.Length == 0) return default(T);
            byte[] data = Convert.FromBase64String(text);
            using Aes aes = Aes.Create();
            aes.Key = Key;
            aes.IV = data.Take(16).ToArray();
            using ICryptoTransform decryptor = aes.CreateDecryptor();
            return TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16)));
        }
    }
}
