/*
 * Error codes in the 30000 range that the bootstrapper passes to IndicateError.
 */
using System.Security.Cryptography.X509Certificates;

namespace Intel.Deployment.Bootstrapper.CAS
{
    public static class CASError    {
        public const int CacheNotStopped             = 30001;
        public const int CertificateNotFound         = 30002;
        public const int IntelSSDNotFound            = 30003;
        public const int IntelSSDDetectionUnavailable= 30004;
    }
}
