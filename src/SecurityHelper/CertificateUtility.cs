using System;
using System.Security.Cryptography.X509Certificates;
using Torritix.SupportAssist.Client.Logger;

namespace Torritix.SupportAssist.Client.SecurityHelper
{
    /// <summary>
    /// Checks the Authenticode signature of the product's files.
    /// </summary>
    public interface ICertificateUtility
    {
        bool IsTorritixSignedFile(string filePath);
    }

    public class CertificateUtility : ICertificateUtility
    {
        private readonly ILogger _logger = LogManager.GetLogger(typeof(CertificateUtility));

        /// <summary>
        /// True when the file's signer builds a valid chain and its subject names Torritix.
        /// </summary>
        public bool IsTorritixSignedFile(string filePath)
        {
            try
            {
                using X509Certificate2 signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
                using X509Chain chain = new X509Chain();
                bool isTorritixSigned = chain.Build(signer) && signer.Subject.Contains("Torritix", StringComparison.OrdinalIgnoreCase);
                _logger.Info($"{filePath} signed by Torritix: {isTorritixSigned}");
                return isTorritixSigned;
            }
            catch (Exception ex)
            {
                _logger.Error($"Signature check of {filePath} failed: {ex.Message}");
                return false;
            }
        }
    }
}
