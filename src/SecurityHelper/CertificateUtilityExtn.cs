/*
 * Covers two setup steps. One trusts the certificate that signed the running assembly. The other
 * writes a new RSA key pair under the ProgramData folder, with the private key encrypted through
 * the injected IEncryptionDecryption. Both methods catch every exception and log it, so neither
 * throws. InstallTorritixCertificate reports a failure as false, while GenerateAsymmetricData just
 * returns.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Torritix.SupportAssist.Client.Logger;

namespace Torritix.SupportAssist.Client.SecurityHelper
{
    /// <summary>
    /// Installs the product's certificate and makes the agent's key pair.
    /// </summary>
    public interface ICertificateUtilityExtn
    {
        bool InstallTorritixCertificate();
        void GenerateAsymmetricData(string programDataDir);
    }

    public class CertificateUtilityExtn : ICertificateUtilityExtn
    {
        private readonly ILogger _logger = LogManager.GetLogger(typeof(CertificateUtilityExtn));
        private readonly IEncryptionDecryption _encryptionDecryption;

        public CertificateUtilityExtn(IEncryptionDecryption encryptionDecryption)
        {
            _encryptionDecryption = encryptionDecryption;
        }

        /// <summary>
        /// Adds the certificate that signed this plugin to the machine's TrustedPublisher store.
        /// </summary>
        public bool InstallTorritixCertificate()
        {
            // CreateFromSignedFile throws for an assembly with no Authenticode signature. Opening
            // the LocalMachine store for writing throws without the needed rights. Either case
            // lands in the catch and returns false.
            try
            {
                using X509Certificate2 certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(Assembly.GetExecutingAssembly().Location));
                using X509Store store = new X509Store(StoreName.TrustedPublisher, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
                _logger.Info("Torritix certificate installed: " + certificate.Subject);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("InstallTorritixCertificate: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes a new RSA key pair into the Agent\Certificate folder under programDataDir: the public
        /// key as PEM, the PKCS#8 private key encrypted for this machine.
        /// </summary>
        public void GenerateAsymmetricData(string programDataDir)
        {
            try
            {
                // The check sits inside the try, so a null or empty folder only logs an error.
                if (string.IsNullOrEmpty(programDataDir))
                {
                    _logger.Error("GenerateAsymmetricData: no ProgramData folder, no keys written.");
                    return;
                }
                string certificateFolder = Path.Combine(programDataDir, "Agent", "Certificate");
                // CreateDirectory does nothing when the folder exists. WriteAllText then
                // overwrites both files, so each call replaces any earlier key pair.
                Directory.CreateDirectory(certificateFolder);
                using RSA rsa = RSA.Create(2048);
                File.WriteAllText(Path.Combine(certificateFolder, "PublicKey.pem"), rsa.ExportSubjectPublicKeyInfoPem());
                // The private key is exported as PKCS#8 bytes and base64-encoded to text before
                // encryption. Reading it back means decrypting, then decoding from base64.
                File.WriteAllText(Path.Combine(certificateFolder, "PrivateKey.dat"), _encryptionDecryption.Encrypt(Convert.ToBase64String(rsa.ExportPkcs8PrivateKey())));
                _logger.Info("Asymmetric key pair written to " + certificateFolder);
            }
            catch (Exception ex)
            {
                _logger.Error("GenerateAsymmetricData: " + ex.Message);
            }
        }
    }
}
