/*
 * Checks the table lookups of GBHeaderHelper without a serial port: the MBC ranges at and just
 * beyond each bound, the battery list over all 256 byte values, and the shape of both maker
 * tables.
 */
using GBCartridgeDumper.Helpers;
using Xunit;

namespace GBCartridgeDumper.Tests
{
    public class GBHeaderHelperTests
    {
        /// <summary>
        /// Each range is tested at both ends and at the neighbouring value outside it, so shifting
        /// any bound by one fails a case.
        /// </summary>
        [Theory]
        [InlineData(0x00, GBHeaderHelper.MBCType.NotSupported)]
        [InlineData(0x01, GBHeaderHelper.MBCType.MBC1)]
        [InlineData(0x03, GBHeaderHelper.MBCType.MBC1)]
        [InlineData(0x04, GBHeaderHelper.MBCType.NotSupported)]
        [InlineData(0x05, GBHeaderHelper.MBCType.MBC2)]
        [InlineData(0x06, GBHeaderHelper.MBCType.MBC2)]
        [InlineData(0x07, GBHeaderHelper.MBCType.NotSupported)]
        [InlineData(0x0E, GBHeaderHelper.MBCType.NotSupported)]
        [InlineData(0x0F, GBHeaderHelper.MBCType.MBC3)]
        [InlineData(0x13, GBHeaderHelper.MBCType.MBC3)]
        [InlineData(0x14, GBHeaderHelper.MBCType.NotSupported)]
        [InlineData(0x18, GBHeaderHelper.MBCType.NotSupported)]
        [InlineData(0x19, GBHeaderHelper.MBCType.MBC5)]
        [InlineData(0x1E, GBHeaderHelper.MBCType.MBC5)]
        [InlineData(0x1F, GBHeaderHelper.MBCType.NotSupported)]
        [InlineData(0xFF, GBHeaderHelper.MBCType.NotSupported)]
        public void GetMBCType_CoversEachControllerRange(int cassetteType, GBHeaderHelper.MBCType expected)
        {
            Assert.Equal(expected, GBHeaderHelper.GetMBCType(cassetteType));
        }

        [Fact]
        public void GetBatteryPresent_IsTrueJustForTheBatteryTypes()
        {
            int[] battery = { 0x03, 0x06, 0x09, 0x0D, 0x0F, 0x10, 0x13, 0x1B, 0x1E, 0x22, 0xFF };
            // Every byte value is tried, so adding a type to either list or dropping one from it
            // makes this fail.
            for (int cassetteType = 0; cassetteType <= 0xFF; cassetteType++)
            {
                Assert.Equal(System.Array.IndexOf(battery, cassetteType) >= 0, GBHeaderHelper.GetBatteryPresent(cassetteType));
            }
        }

        [Fact]
        public void OldMakers_NamesKnownCodesAndGivesEveryByteAnEntry()
        {
            Assert.Equal("Nintendo", GBHeaderHelper.OldMakers[0x01]);
            Assert.Equal("Unknown", GBHeaderHelper.OldMakers[0x02]);
            Assert.Equal(256, GBHeaderHelper.OldMakers.Length);
            // No null anywhere, so any byte read from the header indexes to a name.
            Assert.DoesNotContain(null, GBHeaderHelper.OldMakers);
        }

        [Fact]
        public void NewMakers_AreKeyedAsBInfoClickComputesTheCode()
        {
            // Entries are looked up by integer key, as stored, not by the two header characters.
            Assert.Equal("Nintendo R&D1", GBHeaderHelper.NewMakers[1]);
            Assert.Equal("Konami (Yu-Gi-Oh!)", GBHeaderHelper.NewMakers[104]);
        }
    }
}
