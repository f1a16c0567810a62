/*
 * Gathers the fixed names shared across the program: three database names, each paired with a
 * LocalDB connection string to the same database, a data folder, log, registry and trust-file
 * names, and a certificate fingerprint. DataOrigin has two values naming where data came from.
 */
namespace MiVBCommon
{
    /// <summary>
    /// A class with common constants of MiVB.
    /// </summary>
    public static class Constants
    {
        public const string MiTaiDatabase = "CydetroMiTai";
        /// <summary>
        /// Uses Windows integrated security against the LocalDB instance. The Database value
        /// repeats the name constant above, so the two must change together.
        /// </summary>
        public const string MiTaiLocalDBConnection = @"Server=(localdb)\MSSQLLocalDB;Database=CydetroMiTai;Integrated Security=true";
        public const string SMDRDatabase = "CydetroSMDRProcessor";
        public const string SMDRLocalDBConnection = @"Server=(localdb)\MSSQLLocalDB;Database=CydetroSMDRProcessor;Integrated Security=true";
        public const string TransformDatabase = "CydetroSMDRTransform";
        public const string TransformLocalDBConnection = @"Server=(localdb)\MSSQLLocalDB;Database=CydetroSMDRTransform;Integrated Security=true";
        public const string DataFolder = @"C:\CydetroData";

        public const string MiTaiLogDirectory = "MiTaiLogs";
        public const string SMDRConnectionRegKey = "SMDRConnection";
        public const string MiTaiCertificateTrustFile = "MiTaiTrustBundle.bm";

        public const string TrustedCertFingerprint = "03ed22160d944ab875b34405ac44bcd824fd2536";
        /// <summary>
        /// This literal repeats DataFolder and MiTaiCertificateTrustFile, so changing either of
        /// those constants does not move this path.
        /// </summary>
        public const string TrustBundleFilePath = @"C:\CydetroData\MiTaiTrustBundle.bm";
    }

    public enum DataOrigin
    {
        SMDR,
        MiTai
    }
}
