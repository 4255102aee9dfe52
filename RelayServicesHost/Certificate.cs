using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace RelayServicesHost
{
    /// <summary>One entry of the web server bindings, such as "https://*:8801".</summary>
    public class BindingUrl
    {
        public string Protocol { get; set; }
        public IPAddress IpAddress { get; set; }
        public int Port { get; set; }
    }

    /// <summary>
    /// Reads the web server bindings and loads the certificate that the phone system's web server
    /// uses, so the relay can serve https with it.
    /// </summary>
    public class Certificate
    {
        /// <summary>"*", "+" and "0.0.0.0" mean any address, "localhost" the loopback; the port defaults by protocol.</summary>
        public static BindingUrl ParseUrl(string binding)
        {
            var uri = new Uri(binding.Trim().Replace("*", "0.0.0.0").Replace("+", "0.0.0.0"));
            var protocol = uri.Scheme.ToLowerInvariant() == "http" ? "http" : "https";
            var host = uri.Host.Trim('[', ']');
            return new BindingUrl
            {
                Protocol = protocol,
                IpAddress = host == "localhost" ? IPAddress.Loopback : IPAddress.Parse(host),
                Port = uri.IsDefaultPort ? (protocol == "http" ? 80 : 443) : uri.Port
            };
        }

        /// <summary>
        /// Loads the PEM certificate and key named by AppSettings:CertificatePath and
        /// AppSettings:CertificateKeyPath, or else the first pair in the phone system's web server
        /// folder; throws when none can be loaded.
        /// </summary>
        public static X509Certificate2 LoadCertificate(IConfiguration configuration)
        {
            var certificatePath = configuration.GetValue<string>("AppSettings:CertificatePath");
            var keyPath = configuration.GetValue<string>("AppSettings:CertificateKeyPath");
            if (string.IsNullOrWhiteSpace(certificatePath))
            {
                var folder = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                    ? @"C:\ProgramData\3CX\Bin\nginx\conf\Instance1"
                    : "/var/lib/3cxpbx/Bin/nginx/conf/Instance1";
                certificatePath = Directory.GetFiles(folder, "*-crt.pem").First();
                keyPath = certificatePath.Replace("-crt.pem", "-key.pem");
            }
            return X509Certificate2.CreateFromPemFile(certificatePath, keyPath);
        }
    }
}
