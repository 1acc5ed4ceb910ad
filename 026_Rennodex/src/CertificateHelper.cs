/*
 * Loads an X509 certificate from Package.pfx beside the executing assembly, or by bare relative
 * name when that directory is unknown, and yields null if the file is missing or loading throws.
 */
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

internal static class CertificateHelper
{
    private const string CERTIFICATE_PATH = "Package.pfx";

    private static string GetCertificateFileName()
    {
        var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        return string.IsNullOrEmpty(path) ? CERTIFICATE_PATH : Path.Combine(path, CERTIFICATE_PATH);
    }

    public static X509Certificate? GetCertificate(string password)
    {
        try
        {
            var path = GetCertificateFileName();
            return !File.Exists(path) ? null : new X509Certificate(path, password);
        }
        catch 
        {
            return null;
        }
    }
}
