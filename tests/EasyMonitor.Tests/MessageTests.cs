using EasyMonitor.Smi;
using Xunit;

namespace EasyMonitor.Tests
{
    public class MessageTests
    {
        [Fact]
        public void GetBytesChainsBlocksAndAddsChecksum()
        {
            Message msg = new Message();
            msg.StartByte.SlaveAddr = true;
            msg.StartByte.Addr = 3;
            msg.AddBlock(Message.CMD_GR_KEY).ParamWord = 0x0005;
            msg.AddBlock(Message.CMD_PERCENT_POS).ParamWord = 0x1234;

            byte[] b = msg.GetBytes();

            Assert.Equal(new byte[] { 0x13, 0xC0, 0x00, 0x05, 0x45, 0x12, 0x34, 0xBF }, b);
            Assert.True(Message.TestCheckSum(b));
        }
    }
}
