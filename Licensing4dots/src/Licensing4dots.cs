/*
 * Builds and checks license data for an application on Windows. GetLicenseNumber turns the C:
 * volume serial number, two random values and the application name into a dash-grouped key.
 * GetActivationKey sends a license key and application name to a web service and stores a "SUC-"
 * reply in the "hklm" value of a HKEY_CLASSES_ROOT subkey. GetActivationEndDate reads that stored
 * value back and decodes it, using a freshly generated license number, into a date.
 * GetPermanentDate runs the same decoding on a key passed in. Decoding reads only the first eight
 * characters of the license number, which come from the serial alone, so the random part does not
 * change the result.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Net;

namespace Licensing4dots
{
    /// <summary>
    /// Supplies the time GetPermanentDate reads; GetNistTime returns the local system clock.
    /// </summary>
    internal class InternetTime
    {
        public static DateTime GetNistTime()
        {
            return DateTime.Now;
        }
    }

    public class Licensing4dots
    {
        // use for volume serial
        [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
        static extern long GetVolumeInformation(string PathName, StringBuilder VolumeNameBuffer,
           UInt32 VolumeNameSize, ref UInt32 VolumeSerialNumber, ref UInt32 MaximumComponentLength,
           ref UInt32 FileSystemFlags, StringBuilder FileSystemNameBuffer, UInt32 FileSystemNameSize);

        /// <summary>
        /// Returns a 19-character key of four 4-character groups. appName must have at least 4
        /// characters, or the last loop throws.
        /// </summary>
        public string GetLicenseNumber(string appName)
        {
            string Drive = @"C:\";
            UInt32 serNum = 0;
            UInt32 maxCompLen = 0;
            StringBuilder VolLabel = new StringBuilder(256); // Label
            UInt32 VolFlags = new UInt32();
            StringBuilder FSName = new StringBuilder(256); // File System Name
            try
            {
                // If the call fails or throws, serNum stays 0, and the serial becomes "0777777777"
                // after padding.
                long rc = GetVolumeInformation(Drive, VolLabel, (UInt32)VolLabel.Capacity, ref serNum,
                  ref maxCompLen, ref VolFlags, FSName, (UInt32)FSName.Capacity);
            }
            catch
            { }

            string serial = serNum.ToString();

            // Pads to 10 digits; a 32-bit serial never exceeds 10 decimal digits, so both loops
            // always have digits to read.
            while (serial.Length < 10)
            {
                serial += "7";
            }

            string result = "";

            // generate first 5 places
            char minchar = 'A';
            int min = minchar;
            char maxchar = 'Z';
            int max = maxchar;
            int diffrence = (max - min);

            for (int a = 0; a < 5; a++)
            {

                char num1 = serial[a];
                int i1 = int.Parse(num1.ToString());
                char num2 = serial[a + 5];
                int i2 = int.Parse(num2.ToString());
                // Pairs digit a with digit a+5, then divides by 25 ('Z' minus 'A'). With 4 and 6,
                // 3*10+4 = 34, and 34/25 = 1 gives 'B'. The largest value is 63, so letters range
                // from 'A' to 'C'.
                int result1 = 3 * (i1 + i2) + i1;
                result1 = result1 / diffrence;
                char letter = (char)(Math.Max(min, Math.Min(max, min + result1)));
                result += letter;
            }

            // generate second 5 places
            for (int a = 5; a < 10; a++)
            {
                char num1 = serial[a];
                int i1 = int.Parse(num1.ToString());
                char num2 = serial[a - 5];
                int i2 = int.Parse(num2.ToString());
                // With i1 = 6 and i2 = 4, 2*10+4 = 24, and 24/25 = 0 gives 'A'.
                int result1 = 2 * (i1 + i2) + i2;
                result1 = result1 / diffrence;
                char letter = (char)(Math.Max(min, Math.Min(max, min + result1)));
                result += letter;
            }


            // generate next 2 randomly
            Random random = new Random();
            int r2v1 = random.Next(0, 20);
            int r2v2 = random.Next(0, 15);
            int il1 = min + r2v1;
            int il2 = min + r2v2;

            ushort u1 = (ushort)il1;
            ushort u2 = (ushort)il2;
            // Appending a ushort adds its decimal text, for example 72 and 65, giving four digits
            // here, because both values fall between 65 and 84.
            result += u1;
            result += u2;

            // generate last 4 using the f name
            for (int a = 0; a < 4; a++)
            {
                int i1 = appName[a];
                // For 'A' (65), 3*65/2 = 97, plus 261 gives 358, and 358/25 = 14 gives 'O'.
                int result1 = ((3 * i1) / 2);
                result1 += 4 * i1 + 1;
                result1 = result1 / diffrence;
                char l1 = (char)(Math.Max(min, Math.Min(max, min + result1)));
                result += l1;
            }

            // result holds 18 characters at this point. The groups skip index 4, the fifth serial
            // letter, and drop the final character.
            result = result.Substring(0, 4) + "-" +
                result.Substring(5, 4) + "-" +
                result.Substring(9, 4) + "-" +
                result.Substring(13, 4);

            return result;
        }

        // returns true on success
        public bool GetActivationKey(string licenseKey, string applicationName, string regName)
        {
            // check if registry is set
            // if it is don't do anything (not dependable enough to not to trust)
            RegistryKey rk = Registry.ClassesRoot;
            // The subkey is opened writable under HKEY_CLASSES_ROOT and created if it is absent.
            RegistryKey lang = rk.OpenSubKey(regName, true);
            if (lang == null)
            {
                lang = rk.CreateSubKey(regName);
            }

            string activationKey = lang.GetValue("hklm", "").ToString();

            // If a stored value already exists, the method returns false without contacting the
            // service.
            if (activationKey != String.Empty)
            {
                lang.Close();
                return false;
            }

            WebRequest request = WebRequest.Create(@"http://www.vendor-registration.example/registration2/getActivationKey.php?licenseKey=" + licenseKey
                + "&applicationName=" + applicationName);

            Stream receiveStream = request.GetResponse().GetResponseStream();
            string result = "";

            int maxLength = 23;
            int i = 0;
            // The loop reads at most 23 bytes and trims after each one, so leading whitespace does
            // not count toward the prefix check.
            while (receiveStream.CanRead)
            {
                i++;
                if (i > maxLength)
                {
                    break;
                }
                result += (char)receiveStream.ReadByte();
                result = result.Trim();
            }

            // Only the text after "SUC-" is stored. Any other reply leaves the registry unchanged
            // and returns false.
            if (result.StartsWith("SUC-"))
            {
                // get everything after the 4 characters
                result = result.Substring(4);
                lang.SetValue("hklm", result);
                lang.Close();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Strips the dashes from a 19-character key of the form produced by GetLicenseNumber. Keys
        /// of any other length are returned unchanged.
        /// </summary>
        private string FixKey(string key)
        {
            if (key.Length == 19)
            {
                return key.Substring(0, 4) +
                    key.Substring(5, 4) +
                    key.Substring(10, 4) +
                    key.Substring(15, 4);
            }
            return key;
        }

        /// <summary>
        /// Decodes the stored activation value into a yyyyMMdd date. A missing subkey or a failed
        /// read returns the fixed fallback date.
        /// </summary>
        public DateTime GetActivationEndDate(string applicationName, string regName)
        {
            string activation_key = "";
            RegistryKey rkParent = Registry.ClassesRoot;
            RegistryKey rk = Registry.ClassesRoot;

            try
            {
                rk = rkParent.OpenSubKey(regName, false);

                if (rk == null)
                {
                    return new DateTime(2010, 1, 1);
                }

                // If the value is absent, GetValue returns null and ToString throws; the catch
                // turns that into the fallback date.
                activation_key = rk.GetValue("hklm").ToString();

            }
            catch
            {
                return new DateTime(2010, 1, 1);
            }
            finally
            {
                if (rk != null)
                {
                    rk.Close();
                }
            }

            string number = FixKey(GetLicenseNumber(applicationName));
            string endDateS = "";

            number = FixKey(number);
            activation_key = FixKey(activation_key);


            int maxchar = 'Z';
            int minchar = 'A';

            int diffrence = (maxchar - minchar);

            // Pads applicationName with '0' to at least eight characters; the next line cuts it to
            // exactly eight.
            for (int k = 0; k < 8; k++)
            {
                if (applicationName.Length < k + 1)
                {
                    applicationName += "0";
                }
            }

            applicationName = applicationName.Substring(0, 8);

            // Each pass must yield a single digit so that the eight passes form exactly yyyyMMdd.
            // For example, with name letter 'P' (cr = 90-80 = 10), number[7] = 'C' (67), key
            // letter 'R' (82) and digit '0', the result is 82-67-0-3-10 = 2.
            for (int j = 0; j < 8; j++)
            {
                char c = applicationName[j];
                int crt = c;
                int cr = maxchar - crt;

                char num = number[7 - j];
                // activation_key must hold at least eight characters, or this index throws.
                char key = activation_key[j];

                int i_num = num;
                int i_key = key;

                int se = 0;
                // Reads the mirrored character from the end of the key. A non-digit or a short key
                // leaves se at 0.
                try
                {
                    char c_se = activation_key[15 - j];
                    se = int.Parse(c_se.ToString());
                }
                catch
                { }

                // Each unit of se adds 25, which lets a key letter encode values beyond the A–Z
                // range.
                for (int s = 0; s < se; s++)
                {
                    i_key += diffrence;
                }

                int result = i_key - i_num - j - 3 - cr;

                endDateS += result.ToString();
            }

            // Throws if the decoded digits do not form a valid date or do not come to exactly
            // eight characters.
            DateTime dateTime = new DateTime(int.Parse(endDateS.Substring(0, 4)), int.Parse(endDateS.Substring(4, 2)), int.Parse(endDateS.Substring(6, 2)));

            return dateTime;
        }

        /// <summary>
        /// Applies the same per-character decoding as GetActivationEndDate, but to activationKey as
        /// passed in rather than to the stored registry value.
        /// </summary>
        public DateTime GetPermanentDate(string activationKey, string applicationName)
        {
            // could throw an error
            string number = FixKey(GetLicenseNumber(applicationName));
            string endDateS = "";

            // we just generated the number so no need to check if exists

            DateTime localTime = DateTime.Now;

            try
            {
                localTime = InternetTime.GetNistTime();
            }
            catch
            {
                throw new Exception("Error could not generate Activation Key - L1");
            }

            localTime = localTime.AddDays(15);

            number = FixKey(number);

            string timeNumber = string.Format("{0}{1}{2}", localTime.Year.ToString("D4"), localTime.Month.ToString("D2"), localTime.Day.ToString("D2"));
            activationKey = FixKey(activationKey);


            int maxchar = 'Z';
            int minchar = 'A';

            int diffrence = (maxchar - minchar);

            for (int k = 0; k < 8; k++)
            {
                if (applicationName.Length < k + 1)
                {
                    applicationName += "0";
                }
            }

            applicationName = applicationName.Substring(0, 8);

            // This loop matches the decoding in GetActivationEndDate step for step; the two must
            // change together to decode the same keys.
            for (int j = 0; j < 8; j++)
            {
                char c = applicationName[j];
                int crt = c;
                int cr = maxchar - crt;

                char num = number[7 - j];
                char key = activationKey[j];

                int i_num = num;
                int i_key = key;

                int se = 0;
                try
                {
                    char c_se = activationKey[15 - j];
                    se = int.Parse(c_se.ToString());
                }
                catch
                { }

                for (int s = 0; s < se; s++)
                {
                    i_key += diffrence;
                }

                int result = i_key - i_num - j - 3 - cr;

                endDateS += result.ToString();
            }

            DateTime dateTime = new DateTime(int.Parse(endDateS.Substring(0, 4)), int.Parse(endDateS.Substring(4, 2)), int.Parse(endDateS.Substring(6, 2)));

            return dateTime;
        }
    }
}
