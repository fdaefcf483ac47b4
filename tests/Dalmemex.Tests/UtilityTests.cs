using Dalmemex.Common;
using Xunit;

namespace Dalmemex.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void WordHalvesAndByteSwap()
        {
            Assert.Equal(0x12, Utility.HiByte(0x1234));
            Assert.Equal(0x34, Utility.LoByte(0x1234));
            Assert.Equal(0x3412, Utility.ReverseBytes(0x1234));
        }
    }
}
