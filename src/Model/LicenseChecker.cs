/*
 * Checks a license key against 32-byte SHA-256 hashes held in an embedded resource; an accepted
 * key comes back as '=' plus the Base64 of its hash, and the same method accepts that form
 * directly on later calls.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Reflection;
using System.IO;

namespace ScrumBoard.Model
{
    class LicenseChecker
    {
        private const char PRE_GENERATED_KEY = '=';

       /// <summary>
       /// Returns null for a null or empty key, for an '=' key whose Base64 cannot be decoded, or
       /// for a hash not found in the resource.
       /// </summary>
       public static string CheckKey(string key)
        {
            if (key == null || key == "")
                return null;

            Byte[] keyHash = null;
            Byte[] buff = new byte[32];

            string ret = null;

            Assembly a = Assembly.GetExecutingAssembly();
            Stream s = a.GetManifestResourceStream("ScrumBoard.license.dat");
            if (key.First() == PRE_GENERATED_KEY)
            {
                try
                {
                    keyHash = Convert.FromBase64String(key.Substring(1));
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // assemble the raw key's hash
                keyHash = new Byte[32];
                int i = 0;
                // Folds the resource into 32 bytes by XOR-ing every block it reads into keyHash.
                while (s.Read(buff, 0, 32) != 0)
                {
                    keyHash = keyHash.Zip(buff, (first, second) => first ^ second)
                                     .Select(res => (byte)res).ToArray();
                }

                // Interleaves the first 16 non-dash key characters with the folded bytes,
                // character first, filling the 32-byte buffer that is then hashed.
                foreach (char c in key)
                {
                    if (c != '-' && i < 16)
                    {
                        buff[i * 2    ] = (byte)c;
                        buff[i * 2 + 1] = keyHash[i++];
                    }
                }

                HashAlgorithm sha256 = SHA256.Create();

                keyHash = sha256.ComputeHash(buff);
                // Rewinds so that the hash lookup below scans the resource from its first block.
                s.Seek(0, SeekOrigin.Begin);
            }

            if (keyHash != null)
            {
                // check for key's hash
                while (s.Read(buff, 0, 32) != 0)
                {
                    if (keyHash.SequenceEqual(buff))
                    {
                        ret = PRE_GENERATED_KEY + Convert.ToBase64String(keyHash);
                        break;
                    }
                }
            }
            
            s.Dispose();
            return ret;
        }

        public LicenseChecker()
        {
        }
    }
}
