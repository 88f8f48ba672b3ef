using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Xunit;

public class LicensingTests
{
    Licensing4dots.Licensing4dots licensing = new Licensing4dots.Licensing4dots();

    [Fact]
    public void LicenseNumberIsMadeFromTheSerialAndTheApplicationName()
    {
        string photo = licensing.GetLicenseNumber("PhotoTool");
        string audio = licensing.GetLicenseNumber("AudioTool");

        Assert.Matches(@"^\w{4}-\w{4}-\w{4}-\w{4}$", photo);
        // No kernel32 here: the serial stays 0, which fixes the first two groups.
        Assert.StartsWith("ABBB-ABBB-", photo);
        Assert.StartsWith("ABBB-ABBB-", audio);
        // These are the last three characters of the fourth group.
        Assert.Equal("RWY", photo.Substring(16));
        Assert.Equal("OZW", audio.Substring(16));
    }

    [Fact]
    public void RefusedActivationStoresNoKey()
    {
        string regName = "SecurityTests" + Guid.NewGuid().ToString("N");
        // Binding port 0 gets a free port, which is released so the server can take it.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string stub = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/licence-server.py");
        Process server = Process.Start(new ProcessStartInfo("python3", "\"" + stub + "\" " + port)
            { UseShellExecute = false, RedirectStandardOutput = true });
        try
        {
            // Waits for the server's first line so no request is sent before it listens.
            server.StandardOutput.ReadLine();
            // Activation's web request reaches the local server because it is now the process-wide
            // default proxy.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);

            Assert.False(licensing.GetActivationKey("ABCD-EFGH-IJKL-MNOP", "PhotoTool", regName));
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(regName))
            {
                // The subkey must exist even after a refusal; only the hklm value must be missing.
                Assert.Null(key.GetValue("hklm"));
            }
            // With no stored key, the end date falls back to 2010-01-01.
            Assert.Equal(new DateTime(2010, 1, 1), licensing.GetActivationEndDate("PhotoTool", regName));
        }
        finally
        {
            server.Kill();
            // Passing false means no exception if the subkey was never created.
            Registry.ClassesRoot.DeleteSubKey(regName, false);
        }
    }

    [Fact]
    public void EndDateOfAMachineNeverActivatedIs2010()
    {
        string regName = "SecurityTests" + Guid.NewGuid().ToString("N");

        Assert.Equal(new DateTime(2010, 1, 1), licensing.GetActivationEndDate("PhotoTool", regName));
    }

    [Fact]
    public void PermanentDateDecodesTheDateAKeyCarries()
    {
        // Names of eight letters or more, and shorter ones that the decoding pads with '0'.
        foreach (string name in new[] { "PhotoTool", "Tool" })
        {
            string key = KeyForPastDate(name, "20110203");
            // The dashed form must decode the same as the bare 16 characters.
            string typed = key.Substring(0, 4) + "-" + key.Substring(4, 4) + "-" + key.Substring(8, 4) + "-" + key.Substring(12, 4);

            Assert.Equal(new DateTime(2011, 2, 3), licensing.GetPermanentDate(key, name));
            Assert.Equal(new DateTime(2011, 2, 3), licensing.GetPermanentDate(typed, name));
        }
    }

    // Builds a key for a date long past, so no expiry check would accept it.
    string KeyForPastDate(string name, string pastDate)
    {
        string number = licensing.GetLicenseNumber(name).Replace("-", "");
        // Pads or cuts the name to 8 characters, so "Tool" becomes "Tool0000".
        string padded = (name + "00000000").Substring(0, 8);
        char[] key = new char[16];
        for (int j = 0; j < 8; j++)
        {
            int se = j % 2;
            // For "PhotoTool", "20110203", j=0: 'B'(66) + 2 + 0 + 3 + ('Z'-'P'=10) = 81, giving
            // 'Q'. Odd positions subtract 25.
            key[j] = (char)(pastDate[j] - '0' + number[7 - j] + j + 3 + ('Z' - padded[j]) - 25 * se);
            // The back half mirrors the parity, so key[15] is '0' and key[14] is '1'.
            key[15 - j] = (char)('0' + se);
        }
        return new string(key);
    }
}
