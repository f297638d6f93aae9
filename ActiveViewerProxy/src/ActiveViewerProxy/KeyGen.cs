/*
 * Checks a license key file against this machine. The file's Serial# line must equal
 * LicenseManager.getUniqueId, and the SHA1 of every non-signature line must carry a valid RSA
 * PKCS#1 signature made with the embedded public key. Verify is the only entry point. It returns
 * false, and never throws, for a missing file, a serial mismatch, a bad signature or any other
 * exception.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ActiveViewerProxy
{
    public class KeyGen
    {
        /// <summary>
        /// Hashes the UTF-8 bytes of text with SHA1, giving 20 bytes; Verify uses it both for the
        /// embedded key check and for the signed content.
        /// </summary>
        static byte[] ComputeSha1(string text)
        {
            using (HashAlgorithm algo = HashAlgorithm.Create("SHA1"))
            {
                UTF8Encoding utf8Encoding = new UTF8Encoding();
                byte[] hashb = utf8Encoding.GetBytes(text);
                return algo.ComputeHash(hashb);
            }
        }

        public static bool Verify(string keyFile)
        {
            try
            {
                String uniqueKey = LicenseManager.getUniqueId();
                FileStream fs = null;
                try
                {
                    // A missing or unopenable file is reported on the console and gives false
                    // before any parsing.
                    fs = new FileStream(keyFile, FileMode.Open);
                }
                catch (Exception ec)
                {
                    Console.WriteLine("Key file not present");
                    return false;
                }

                StreamReader tr = new StreamReader(fs);
                String line = null;
                String data = "";
                String sign = "";

                String serialNumber = "";
                // Every line except the Signature line is rebuilt with a trailing "\n", so a file
                // saved with CRLF endings yields the same signed data as one saved with LF.
                while ((line = tr.ReadLine()) != null)
                {
                    if (line.StartsWith("Signature") == false)
                    {
                        data += (line + "\n");
                        if (line.StartsWith("Serial#"))
                        {
                            // If a line has no space, IndexOf returns -1 and the whole line
                            // becomes the value.
                            serialNumber = line.Substring(line.IndexOf(" ") + 1);
                        }
                    }
                    else
                    {
                        // If several Signature lines appear, the last one read wins.
                        sign = line.Substring(line.IndexOf(" ") + 1);
                    }
                }
                tr.Close();
                fs.Close();
                uniqueKey = uniqueKey.Trim();
                serialNumber = serialNumber.Trim();

                // The serial check runs before any cryptography, so a key issued for another
                // machine fails here.
                if (uniqueKey != serialNumber)
                {
                    return false;
                }

                string keyX = "<RSAKeyValue><Modulus>zkNkLvrd/HTbM2bQlVwwDkVvhlW9wBrVb+iIyTP/WSycovVCYirNGDvjJjfnBiOoXK0A/gCGTj6RX0i1nEVT5CinNbSqNQUeVzWvYunVoOKieuuEPSo6JkzkRnqqKipdmL3iMSrhxO0XyBfO1WkJTBEX0JiHCQeAyqhbP2xr5SU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                System.IO.StringReader sr = new System.IO.StringReader(keyX);
                String x = sr.ReadToEnd();
                sr.Close();
                byte[] test = ComputeSha1(x);
                string test2 = Convert.ToBase64String(test);

                // The embedded key XML must hash to this stored digest, so any edit to keyX makes
                // every key file fail verification.
                if (test2 != "1n5CXQKiVcFH3cLh2XhDrcBkLTg=")
                {
                    return false;
                }

                RSACryptoServiceProvider csp = new RSACryptoServiceProvider();
                csp.FromXmlString(x);

                AsymmetricSignatureDeformatter f = new RSAPKCS1SignatureDeformatter(csp);
                f.SetHashAlgorithm("SHA1");

                String datax = Convert.ToBase64String(ComputeSha1(data));

                // Checks the decoded signature against the SHA1 of data; a sign value that is not
                // valid Base64 throws and ends in the outer catch with false.
                bool result = f.VerifySignature(ComputeSha1(data), Convert.FromBase64String(sign));
                return result;
            }
            catch (Exception e)
            {
                return false;
            }
        }
    }
}
