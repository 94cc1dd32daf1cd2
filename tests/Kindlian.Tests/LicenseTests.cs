/*
 * Checks that any entered licence code is rejected and nothing is written to LICENSE_PATH. It also
 * checks that loading with no stored licence gives one that is neither valid nor an evaluation
 * licence.
 */
using System.IO;
using Kindlian.Helpers;
using Kindlian.ViewModels;
using LogicNP.CryptoLicensing;
using Xunit;

namespace Kindlian.Tests
{
    [Trait("Category", "Database")]
    public class LicenseTests
    {
        [Fact]
        public void AnEnteredCodeIsRefusedAndNoLicenceIsStored()
        {
            using (new TestLibrary())
            {
                Assert.NotEqual(LicenseStatus.Valid, OptionsViewModel.ValidateLicense("any code"));
                Assert.False(File.Exists(IOHelper.LICENSE_PATH));

                var license = OptionsViewModel.LoadLicense();
                Assert.NotEqual(LicenseStatus.Valid, license.Status);
                Assert.False(license.IsEvaluationLicense());
            }
        }
    }
}
