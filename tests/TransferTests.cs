using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace TeachMidDll.Tests
{
    public class TransferTests
    {
        [Fact]
        public void ZK2NLTurnsAFrameStringIntoAnRteMessage()
        {
            // head, reader 0x0102, length, card 0x000000C8, command 5, flag, question 7, answer 0x000102;
            // one frame byte a character, so 0xC8 is above ASCII
            string frame = Encoding.Latin1.GetString(new byte[] { 0x0A, 0x01, 0x02, 0x0E, 0x00, 0x00, 0x00, 0xC8, 0x05, 0x00, 0x07, 0x00, 0x01, 0x02 });

            string message = new Transfer().ZK2NL(frame);

            Match m = Regex.Match(message, @"^(RTE\d{4}1258 {15}0023050000000200007" + "00000258)([0-9A-F]{4})$");
            Assert.True(m.Success, message);
            Assert.Equal(Frames.Crc16Modbus(m.Groups[1].Value), m.Groups[2].Value);
        }
    }
}
