/*
 * Tests how Message builds and reads telegrams: a start byte, a chain of command blocks whose
 * parameters take one, two or four bytes, and a closing checksum. GetBytes and SetBytes turn the
 * shared Telegram into a message and back, and ToString renders a message for the log, naming
 * manufacturers from an optional table.
 */
using System.Data;
using EasyMonitor.Smi;
using Xunit;

namespace EasyMonitor.Tests
{
    public class MessageTests
    {
        // Slave 3; POS1 with 1 byte, %POS with a word, PAR_VALUE with a dword (length code 3); checksum.
        private static readonly byte[] Telegram =
            { 0x13, 0xA3, 0x07, 0xC5, 0x12, 0x34, 0x7F, 0x89, 0xAB, 0xCD, 0xEF, 0xC9 };

        [Fact]
        public void GetBytesChainsBlocksAndAddsChecksum()
        {
            Message msg = new Message();
            msg.StartByte.SlaveAddr = true;
            msg.StartByte.Addr = 3;
            // AddBlock returns the new block, so its parameter can be set in the same statement.
            msg.AddBlock(Message.CMD_POS1).Param = 0x07;
            msg.AddBlock(Message.CMD_PERCENT_POS).ParamWord = 0x1234;
            msg.AddBlock(Message.CMD_PARAM_VALUE).ParamDWord = 0x89ABCDEF;

            // A fourth block is refused: AddBlock returns null, and GetBytes still gives exactly
            // the twelve bytes of Telegram.
            Assert.Null(msg.AddBlock(Message.CMD_UP));
            Assert.Equal(Telegram, msg.GetBytes());
        }

        [Fact]
        public void SetBytesFollowsChainAndClearsEarlierTelegram()
        {
            Message msg = new Message();
            // The result is the index of the checksum byte, 11 for the twelve-byte telegram; the
            // two bytes after it are ignored.
            Assert.Equal(11, msg.SetBytes(new byte[] { 0x13, 0xA3, 0x07, 0xC5, 0x12, 0x34, 0x7F, 0x89, 0xAB, 0xCD, 0xEF, 0xC9, 0xC5, 0x01 }));
            Assert.Equal(4, msg[2].Length);
            Assert.Equal(0x89ABCDEFu, msg[2].ParamDWord);
            Assert.Equal(Telegram, msg.GetBytes());

            // Reading a shorter telegram into the same object clears the old blocks; here 2 is
            // returned and block 1 is empty again.
            Assert.Equal(2, msg.SetBytes(new byte[] { 0x13, 0x01, 0xEC, 0xC5, 0x12 }));
            Assert.True(msg[1].Empty);
            Assert.Equal(new byte[] { 0x13, 0x01, 0xEC }, msg.GetBytes());
        }

        [Fact]
        public void TestCheckSumCountsGivenBytesOnly()
        {
            Assert.True(Message.TestCheckSum(Telegram));
            // The length limits the bytes counted: leaving out Telegram's last byte fails, three
            // of four bytes pass, and a length past the array's end fails.
            Assert.False(Message.TestCheckSum(Telegram, Telegram.Length - 1));
            Assert.True(Message.TestCheckSum(new byte[] { 0x13, 0x01, 0xEC, 0x55 }, 3));
            Assert.False(Message.TestCheckSum(new byte[] { 0x13, 0x01, 0xEC }, 4));
        }

        [Fact]
        public void SetBytesOnBrokenTelegrams()
        {
            Message msg = new Message();
            msg.SetBytes(Telegram);
            // block 0 announces a follower whose header is missing
            msg.SetBytes(new byte[] { 0x13, 0xC5, 0x12, 0x34 });
            // A follower announced without its header makes the whole message invalid, and
            // ToString then shows the raw bytes in hex.
            Assert.True(msg.Invalid);
            Assert.Equal("Fehlerhaftes Telegramm: 13 C5 12 34", msg.ToString());

            // word parameter cut short: what is there is kept, the rest is zero
            Assert.Equal(3, msg.SetBytes(new byte[] { 0x13, 0x45, 0xAB }));
            Assert.False(msg.Invalid);
            Assert.Equal(0xAB00, msg[0].ParamWord);
        }

        /// <summary>
        /// The start byte decides the prefix: 0x11 gives Slave 1, 0x02 takes its name from the
        /// table, 0x05 is missing from it and is shown by number, and 0x00 gives all manufacturers;
        /// table names are followed by two spaces.
        /// </summary>
        [Theory]
        [InlineData(0x11, "Slave 1 [GR_KEY (1,2)] [%POS_W (0032)]")]
        [InlineData(0x02, "Hersteller 2  [GR_KEY (1,2)] [%POS_W (0032)]")]
        [InlineData(0x05, "Manu 5 [GR_KEY (1,2)] [%POS_W (0032)]")]
        [InlineData(0x00, "Alle Hersteller  [GR_KEY (1,2)] [%POS_W (0032)]")]
        public void ToStringDecodesWrite(byte start, string expected)
        {
            DataTable manu = new DataTable();
            manu.Columns.Add("Manu", typeof(byte));
            manu.Columns.Add("Name", typeof(string));
            manu.Rows.Add((byte)2, "Hersteller 2");
            Message msg = new Message(manu);
            msg.StartByte.Byte = start;
            // 0x0006 has bits 1 and 2 set, which ToString lists as (1,2).
            msg.AddBlock(Message.CMD_GR_KEY).ParamWord = 0x0006;
            msg.AddBlock(Message.CMD_PERCENT_POS).ParamWord = 0x0032;

            Assert.Equal(expected, msg.ToString());
        }

        [Fact]
        public void ToStringDecodesReadAnswer()
        {
            Message msg = new Message();
            // An answer starting with ANS_STX is shown as STX, and its blocks carry the read
            // names, %POS_R rather than the %POS_W used when writing.
            msg.SetBytes(new byte[] { Message.ANS_STX, 0x80, 0x45, 0x12, 0x34, 0x06 });

            Assert.Equal("STX [DIAG_ALL] [%POS_R (1234)]", msg.ToString());
        }
    }
}
