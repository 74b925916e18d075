/*
 * Unit tests for charger logic with no device attached: the defaults written into a ChargeData for
 * each battery type, loading an Intel HEX firmware image into a flat byte buffer, parsing the
 * upgrade list JSON into versions records, and the frame checksum check in DealtransferData.
 */
using System.Text;
using ChargeMaster;
using Xunit;

namespace ChargeMaster.Tests
{
    public class RulesTests
    {
        [Theory]
        [InlineData(0, 9, 8, 3200, 4200)]   // LiPo
        [InlineData(3, 9, 8, 3000, 4350)]   // LiHv
        [InlineData(4, 21, 20, 900, 4)]     // NiMH
        [InlineData(5, 0, 3, 900, 4)]       // NiCd, and a Cell of 0 becomes 3
        [InlineData(6, 13, 12, 1800, 0)]    // Pb
        public void DefaultDataSetsVoltagesAndClampsCellsForEachType(int type, int cell, int expectedCell, int cellVoltage, int endVoltage)
        {
            // LiPwmMode, CCurrent and Cyc_count start at values other than their defaults, so the
            // assertions show that getDefautData overwrites them and does not only fill empty
            // fields.
            ChargeData data = new ChargeData() { BattType = type, Cell = cell, LiPwmMode = 2, CCurrent = 5000, Cyc_count = 4 };

            ConfigData.getDefautData(data);

            Assert.Equal(expectedCell, data.Cell);
            Assert.Equal(cellVoltage, data.CellVoltage);
            Assert.Equal(endVoltage, data.EndVoltage);
            Assert.Equal(0, data.LiPwmMode);
            Assert.Equal(100, data.CCurrent);
            Assert.Equal(100, data.DCurrent);
            Assert.Equal(1, data.Cyc_count);
        }

        [Fact]
        public void FirmwareHexLoadsDataRecordsAtTheirAddresses()
        {
            string hex = ":0300000002000CEF\r\n:02001000AA55EF\r\n:00000001FF\r\n";
            FrimwareFile file = new FrimwareFile(Encoding.ASCII.GetBytes(hex), 7);

            byte[] bin = file.loadBinBuff();

            Assert.Equal(new byte[] { 0x02, 0x00, 0x0C, 0xFF }, new[] { bin[0], bin[1], bin[2], bin[3] });
            // Address 0x0F lies between the two data records and no record writes it, so the test
            // expects gaps in the image to read 0xFF.
            Assert.Equal(0xFF, bin[0x0F]);
            Assert.Equal(new byte[] { 0xAA, 0x55, 0xFF }, new[] { bin[0x10], bin[0x11], bin[0x12] });
            // max_add is expected to be the highest address written, the last byte of the second
            // record, and not one past it.
            Assert.Equal(0x12, file.max_add);
        }

        [Fact]
        public void UpgradeListParsesAsTheSystemPageReadsIt()
        {
            string json = "[{\"id\":12,\"version\":\"1.05\",\"memo\":{\"cn\":\"c\",\"en\":\"Fixes\",\"tw\":\"t\",\"jp\":\"j\"},\"download_url\":\"http://localhost/12.hex\"}]";

            versions[] list = JSON.parse<versions[]>(json);

            Assert.Single(list);
            Assert.Equal(12, list[0].id);
            Assert.Equal("1.05", list[0].version);
            Assert.Equal("Fixes", list[0].memo.en);
            Assert.Equal("http://localhost/12.hex", list[0].download_url);
        }

        [Fact]
        public void CheckSumAcceptsTheStopFrameAndRejectsChangedOrShortFrames()
        {
            byte[] stop = { 0x00, 0x0F, 0x03, 0xFE, 0x00, 0xFE, 0xFF, 0xFF };
            // The third frame byte is passed as the length, and the checksum must match only when
            // both the data bytes and that length are the ones the frame was built with; each of
            // the next two cases changes one of them.
            Assert.True(DealtransferData.CreateCheckSum(stop[2], stop, 3));

            byte[] changed = (byte[])stop.Clone();
            changed[4] = 0x01;
            Assert.False(DealtransferData.CreateCheckSum(changed[2], changed, 3));

            byte[] shortFrame = (byte[])stop.Clone();
            shortFrame[2] = 2;
            Assert.False(DealtransferData.CreateCheckSum(shortFrame[2], shortFrame, 3));
        }
    }
}
