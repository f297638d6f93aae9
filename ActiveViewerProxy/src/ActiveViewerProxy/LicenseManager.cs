/*
 * Builds a machine identifier from WMI data: the processor IDs, one network adapter MAC address
 * with colons removed, and the C: volume serial number, in that order. KeyGen.Verify compares this
 * string with a key file's serial. Each stage that throws appends a fixed marker instead, so a
 * string is always returned.
 */
using System;
using System.Management;
using System.Security.Cryptography;

namespace ActiveViewerProxy
{
    public class LicenseManager
    {
        public static String sign()
        {
            RSACryptoServiceProvider csp = new RSACryptoServiceProvider();

            return null;
        }

        public static String getUniqueId()
        {
            string key = "";
            try
            {
                ManagementClass managClass = new ManagementClass("win32_processor");
                ManagementObjectCollection managCollec = managClass.GetInstances();

                // Processor IDs of every instance are concatenated in enumeration order; a null
                // value adds nothing to the string.
                foreach (ManagementObject managObj in managCollec)
                {
                    key += managObj.Properties["ProcessorId"].Value;
                }
            }
            catch (Exception e)
            {
                key += "PUK";
            }

            try
            {
                ManagementClass managClassX = new ManagementClass("win32_networkadapter");

                // The break keeps only the first adapter WMI returns, even when its MAC value is
                // null.
                foreach (ManagementObject managObj in managClassX.GetInstances())
                {
                    key += managObj.Properties["MACAddress"].Value;
                    break;
                }
            }
            catch (Exception ef)
            {
                key += "NUK";
            }

            // Colons are stripped before the drive serial is appended, so only the processor and
            // MAC parts are affected.
            key = key.Replace(":", "");

            //C Drive
            string strDrive = "C"; //Drive
            {
                try
                {
                    ManagementObject p = new ManagementObject("Win32_Logicaldisk=\"" + strDrive + ":\"");
                    // If either property is null, ToString throws and DUK is appended in place of
                    // the serial.
                    string LogicalDriveLabel = p.Properties["Volumename"].Value.ToString();
                    string Serial_Number = p.Properties["Volumeserialnumber"].Value.ToString();
                    key += Serial_Number;
                }
                catch (Exception ef)
                {
                    key += "DUK";
                }
            }

            return key;
        }
    }
}
