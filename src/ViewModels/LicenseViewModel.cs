using System.Windows;
using Kindlian.Core;
using LogicNP.CryptoLicensing;

namespace Kindlian.ViewModels
{
    /// <summary>
    /// Licence entry dialog (LicenseView). Ok validates the code through
    /// OptionsViewModel.ValidateLicense, which saves the licence only when it is valid.
    /// </summary>
    public class LicenseViewModel : ChildDialogScreen
    {
        private string license;

        public LicenseViewModel(CryptoLicense license)
        {
            // Starts with the code of the loaded licence, if it has one.
            License = license?.LicenseCode;
        }

        public string License
        {
            get { return license; }
            set
            {
                license = value;
                NotifyOfPropertyChange(() => License);
            }
        }

        public void Paste()
        {
            License = Clipboard.GetText();
        }

        public async void Ok()
        {
            if (OptionsViewModel.ValidateLicense(License) == LicenseStatus.Valid)
            {
                DialogResult = true;
                Close();
            }
            else
            {
                await ShowMessage.ShowError(Strings.Strings.InvalidKey, Strings.Strings.WrongKey);
            }
        }
    }
}
