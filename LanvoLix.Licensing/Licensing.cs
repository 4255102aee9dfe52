/*
 * Defines the licence request, response and stored-licence records, and encrypts requests and
 * responses as JSON under a key string. The key string is hashed with SHA-256 into an AES-256 key.
 * The text is encrypted in CBC mode with a fresh IV, and the IV followed by the ciphertext is sent
 * as Base64. Decryption splits the first 16 bytes back off as the IV. Fingerprint helpers read the
 * CPU, disk, machine name and network details, using Linux system files when present and Windows
 * values otherwise.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace LanvoLix.Licensing
{
    public static class ProductCode
    {
        public const string ProductName = "3CX";
        public const string Product = "3CXRELAYCV16";
        public const string ProductSelection = "V16";
    }

    public class LicenseRegisterRequest
    {
        public string Key { get; set; }
        public string CustomerName { get; set; }
        public string ContactName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Reseller { get; set; }
        public string VTProduct { get; set; }
        public string VTVersion { get; set; }
        public string PBXVersion { get; set; }
        public string PBXProduct { get; set; }
        public string PBXSimCalls { get; set; }
        public string CPU { get; set; }
        public string HD { get; set; }
        public string MAC { get; set; }
        public string PC { get; set; }
        public string IP { get; set; }
    }

    public class LicenseRegisterResponse
    {
        public string Err { get; set; }
        public string Key { get; set; }
        public string LicExp { get; set; }
        public string LicDis { get; set; }
        public string LicAct { get; set; }
        public string LicQTY { get; set; }
        public string PBXProduct { get; set; }
        public string PBXVersion { get; set; }
        public string PBXSimCalls { get; set; }
        public string VTProduct { get; set; }
        public string VTVersion { get; set; }
    }

    public class LicenseInfo
    {
        public string Key { get; set; }
        public string AuthKey { get; set; }
        public string GraceDuration { get; set; }
        public string ExpireAction { get; set; }
        public string SimultaneousCalls { get; set; }
        public string CustName { get; set; }
        public string ContactName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Reseller { get; set; }
        public string CXProd { get; set; }
        public string CXVer { get; set; }
        public string VTProd { get; set; }
        public string VTVer { get; set; }
        public string CPU { get; set; }
        public string PC { get; set; }
        public string MAC { get; set; }
        public string HD { get; set; }
    }

    public class LocalNicProperties
    {
        public string MacAddress { get; set; }
        public string IpAddress { get; set; }
    }

    /// <summary>
    /// Licence requests and responses travel AES-encrypted under the key that each call names;
    /// the machine's fingerprint goes into each request.
    /// </summary>
    public static class LanvoLixLicenseManager
    {
        /// <summary>
        /// System.Text.Json defaults keep the C# property names as the JSON names, and default
        /// deserialization matches names case-sensitively, so both sides must use these exact
        /// names.
        /// </summary>
        public static string EncryptLicenseRequest(LicenseRegisterRequest request, string key) => Encrypt(JsonSerializer.Serialize(request), key);

        public static string EncryptLicenseResponse(LicenseRegisterResponse response, string key) => Encrypt(JsonSerializer.Serialize(response), key);

        /// <summary>Throws when the text was not encrypted under this key.</summary>
        public static LicenseRegisterResponse DecryptLicenseResponse(string encrypted, string key = "") =>
            JsonSerializer.Deserialize<LicenseRegisterResponse>(Decrypt(encrypted, key));

        /// <summary>
        /// Only the key is set here; the CBC mode, PKCS7 padding and random IV come from
        /// Aes.Create, and the IV travels inside the message.
        /// </summary>
        private static Aes NewAes(string key)
        {
            var aes = Aes.Create();
            // A key string of any length hashes to 32 bytes, so AES always runs with a 256-bit
            // key.
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? ""));
            return aes;
        }

        private static string Encrypt(string text, string key)
        {
            using var aes = NewAes(key);
            // aes.IV is a random 16-byte block generated for this instance, so the same text
            // encrypts differently on each call.
            var data = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            // The layout is the IV (16 bytes) followed by the ciphertext. For example, 20 bytes of
            // JSON pad to 32, giving 48 bytes, or 64 Base64 characters.
            return Convert.ToBase64String(aes.IV.Concat(data).ToArray());
        }

        private static string Decrypt(string encrypted, string key)
        {
            using var aes = NewAes(key);
            var bytes = Convert.FromBase64String(encrypted);
            // The first 16 bytes are the IV and the rest the ciphertext. A wrong key usually fails
            // the padding check and throws CryptographicException, and input shorter than 16 bytes
            // throws ArgumentOutOfRangeException from AsSpan.
            return Encoding.UTF8.GetString(aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16)));
        }

        /// <summary>
        /// On Linux this takes the first "model name" or "CPU part" line and keeps the text after
        /// its last colon. Otherwise it uses the PROCESSOR_IDENTIFIER variable, and it returns an
        /// empty string when nothing is found.
        /// </summary>
        public static string GetCPU() =>
            File.Exists("/proc/cpuinfo")
                ? File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name") || l.StartsWith("CPU part"))?.Split(':').Last().Trim() ?? ""
                : Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? "";

        public static string GetPCName() => Environment.MachineName;

        /// <summary>
        /// Returns an empty string when no interface qualifies.
        /// </summary>
        public static string GetMAC() => GetLocalNicProperties().MacAddress;

        /// <summary>
        /// Despite the name, no disk serial is read: this is the machine-id text on Linux and the
        /// Windows system folder path elsewhere.
        /// </summary>
        public static string GetHardDisk() =>
            File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.SystemDirectory;

        /// <summary>The first network interface that is up and not the loopback.</summary>
        public static LocalNicProperties GetLocalNicProperties()
        {
            // Takes the first match in the order the system lists interfaces, so with several
            // active adapters the result follows that order; virtual adapters are not excluded.
            var nic = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            // MAC is the hex digits with no separators, as PhysicalAddress.ToString gives them. IP
            // is the interface's first IPv4 unicast address, or empty when there is none.
            return new LocalNicProperties
            {
                MacAddress = nic?.GetPhysicalAddress().ToString() ?? "",
                IpAddress = nic?.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString() ?? ""
            };
        }
    }
}
