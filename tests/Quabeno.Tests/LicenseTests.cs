/*
 * Checks that the TalviNia and RalbeTec licence services both report an invalid licence with the
 * "missing" validation code when the farm stores no licence. The RalbeTec test also checks that
 * this licence does not count as the advanced edition.
 */
extern alias talvinia;
extern alias ralbetec;

using Xunit;

namespace Quabeno.Tests
{
    /// <summary>The licence rule every licensed screen rests on: a farm without a stored licence gets "missing".</summary>
    public class LicenseTests
    {
        /// <summary>
        /// Validation code both services give for an absent licence. The same value is expected
        /// from each product.
        /// </summary>
        private const long Missing = 2;

        [Fact]
        public void FilePoint_NewFarmWithoutLicense_IsMissing()
        {
            var license = new talvinia::Quabeno.TalviNia.Services.LicenseService().GetLicense();

            Assert.False(license.IsValid);
            Assert.Equal(Missing, license.ValidationCode);
        }

        [Fact]
        public void RalbeTec_NewFarmWithoutLicense_IsMissing()
        {
            var service = new ralbetec::Quabeno.RalbeTec.Services.LicenseService();
            var license = service.GetLicense();

            Assert.False(license.IsValid);
            Assert.Equal(Missing, license.ValidationCode);
            // An unlicensed result must not unlock the advanced edition either.
            Assert.False(service.IsValidAdvancedEdition(license));
        }
    }
}
