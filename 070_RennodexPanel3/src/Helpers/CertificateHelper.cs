/*
 * Obtains and loads the HTTPS certificate for the panel's Kestrel endpoints. UpdateCertificate
 * posts the machine's local addresses plus "localhost" to the cert endpoint under the auth URL and
 * saves the returned bytes as Cert.pem in a temp subfolder. IsCertificateExists reports whether
 * that file is present. UseHttpsPem reads such a PEM, holding the certificate followed by its
 * private key, and binds the combined certificate to a listen endpoint.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Rennodex.Panel3.Helpers
{
    public static class CertificateHelper
    {
        public static readonly string CertificateDir = Path.Combine(StoragePathHelper.Temp, "Certificate");
        public static readonly string CertificateFileName = Path.Combine(CertificateDir, "Cert.pem");
        public static void UpdateCertificate()
        {
            try
            {
                EventsLogger.Info("UpdateCertificate", "+");
                // The folder is created before the auth URL check, so it exists even when nothing
                // is downloaded.
                if (!Directory.Exists(CertificateDir))
                {
                    Directory.CreateDirectory(CertificateDir);
                }
                // This return sits inside the try block, so the closing "-" log entry is not
                // written.
                if (String.IsNullOrEmpty(CommandLine.auth_url))
                {
                    return;
                }
                Uri url = new Uri(CommandLine.auth_url);
                url = Append(url, "cert");
                // Every unicast address of every interface, IPv4 and IPv6, as text, with
                // "localhost" last; it is posted as a JSON array of strings.
                string[] localName = NetworkInterface.GetAllNetworkInterfaces()
                                                     .SelectMany(a => a.GetIPProperties().UnicastAddresses)
                                                     .Select(a => a.Address.ToString()).Concat(new string[] { "localhost" }).ToArray();
                HttpResponseMessage response = HttpHelper.Post(url.ToString(), Serializer.JsonSerializeToString(localName, null));
                // A non-success status throws into the catch before the file is opened, so an
                // earlier Cert.pem stays untouched.
                response.EnsureSuccessStatusCode();
                byte[] content = response.Content.ReadAsByteArrayAsync().Result;
                // FileMode.Create truncates an existing file, so each successful download fully
                // replaces the previous one.
                using (
                    FileStream stream = new FileStream(CertificateFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                    stream.Write(content, 0, content.Length);
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error("CertificateHelper", ex);
            }
            EventsLogger.Info("UpdateCertificate", "-");
        }
        public static bool IsCertificateExists()
        {
            return File.Exists(CertificateFileName);
        }
        public static Uri Append(Uri uri, params string[] paths)
        {
            return new Uri(paths.Aggregate(uri.AbsoluteUri, (current, path) => $"{current.TrimEnd('/')}/{path.TrimStart('/')}"));
        }
        public static void UseHttpsPem(this ListenOptions options, string pemFile)
        {
            var pemCertificate = LoadPemCertificate(pemFile);
            // Blocks on the asynchronous load; any failure surfaces here wrapped in an
            // AggregateException.
            options.UseHttps(pemCertificate.Result);
        }
        public static async Task<X509Certificate2> LoadPemCertificate(string certificatePath)
        {
            using (var publicKey = new X509Certificate2(certificatePath))
            {
                var pem = await File.ReadAllTextAsync(certificatePath);
                // For a certificate block, a line break, then a key block, splitting on dashes and
                // dropping empties gives 0 "BEGIN CERTIFICATE", 1 certificate body, 2 "END
                // CERTIFICATE", 3 the line break, 4 the key label, 5 the key body.
                var section = pem.Split("-", StringSplitOptions.RemoveEmptyEntries);
                {
                    // FromBase64String skips the line breaks inside the body.
                    var privateKeyBytes = Convert.FromBase64String(section[5]);
                    using (var rsa = RSA.Create())
                    {
                        // The label picks the format: PKCS#8 for "PRIVATE KEY", PKCS#1 for "RSA
                        // PRIVATE KEY".
                        switch (section[4])
                        {
                        case "BEGIN PRIVATE KEY":
                            rsa.ImportPkcs8PrivateKey(privateKeyBytes, out _);
                            break;
                        case "BEGIN RSA PRIVATE KEY":
                            rsa.ImportRSAPrivateKey(privateKeyBytes, out _);
                            break;
                        }
                        var certificate = publicKey.CopyWithPrivateKey(rsa);
                        // Reloading from exported PFX bytes gives a certificate built from data,
                        // not tied to the rsa and publicKey objects disposed when these using
                        // blocks end.
                        return new X509Certificate2(certificate.Export(X509ContentType.Pfx));
                    }
                }
            }
        }
    }
}
