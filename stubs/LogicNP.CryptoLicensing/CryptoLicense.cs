// Stand-in for LogicNP.CryptoLicensing (commercial, not served here). It ALWAYS refuses: no licence code
// ever validates, Load never yields a valid or evaluation licence, and no key or licence file is ever made
// (nothing is read from or written to disk or the registry).
namespace LogicNP.CryptoLicensing
{
    public enum LicenseStatus
    {
        Valid,
        NotValidated,
        InvalidSignature,
        Expired
    }

    public enum LicenseStorageMode
    {
        ToFile
    }

    /// <summary>A licence that is never valid. The storage mode and validation key are accepted and ignored.</summary>
    public class CryptoLicense
    {
        private string licenseCode;

        public CryptoLicense(LicenseStorageMode storageMode, string validationKey)
        {
            Status = LicenseStatus.NotValidated;
        }

        /// <summary>Never <see cref="LicenseStatus.Valid"/>.</summary>
        public LicenseStatus Status { get; private set; }

        /// <summary>Setting a code only resets the status to NotValidated; no code ever validates.</summary>
        public string LicenseCode
        {
            get { return licenseCode; }
            set
            {
                licenseCode = value;
                Status = LicenseStatus.NotValidated;
            }
        }

        /// <summary>Kept but never read or written.</summary>
        public string FileStoragePath { get; set; }

        public short MaxUsageDays => 0;

        public short RemainingUsageDays => 0;

        /// <summary>Loads nothing: returns false and the status stays NotValidated.</summary>
        public bool Load()
        {
            Status = LicenseStatus.NotValidated;
            return false;
        }

        /// <summary>Always InvalidSignature.</summary>
        public LicenseStatus ValidateSignature()
        {
            Status = LicenseStatus.InvalidSignature;
            return Status;
        }

        /// <summary>Writes nothing; returns false.</summary>
        public bool Save()
        {
            return false;
        }

        public bool IsEvaluationLicense()
        {
            return false;
        }
    }
}
