using System.Net;
using Obdenix.Slmp;
using Obdenix.SlmpNet462;
using SlmpPlcSimulator;
using Xunit;

namespace Foundation.Tests
{
    public class SlmpTests
    {
        [Fact]
        public async Task WordsAreWrittenAndReadBackThroughThePlc()
        {
            using var simulator = new PlcSimulator().Start();
            simulator[(byte)MemLocation.D, 100] = 7;

            using var plc = new Plc();
            await plc.InitAsync(IPAddress.Loopback, simulator.Port);

            Assert.Equal(new List<ushort> { 7, 0 }, await plc.SendRequestAsync(Request.CreateReadRequest(MemLocation.D, 100, 2)));

            await plc.SendRequestAsync(Request.CreateWriteRequest(MemLocation.D, 101, 2, [1234, 65535]));
            Assert.Equal(1234, simulator[(byte)MemLocation.D, 101]);
            Assert.Equal(new List<ushort> { 7, 1234, 65535 }, await plc.SendRequestAsync(Request.CreateReadRequest(MemLocation.D, 100, 3)));
        }

        [Fact]
        public async Task BitsAreWrittenAndReadAsNibbles()
        {
            using var simulator = new PlcSimulator().Start();
            simulator[(byte)MemLocation.M, 1] = 1;

            using var plc = new Plc();
            await plc.InitAsync(IPAddress.Loopback, simulator.Port);

            await plc.SendRequestAsync(Request.CreateWriteRequest(MemLocation.M, 10, 1, [1]));
            Assert.Equal(1, simulator[(byte)MemLocation.M, 10]);

            // Points 0 and 1 share the first byte (high nibble first); the parser pairs bytes into one word.
            var values = await plc.SendRequestAsync(Request.CreateReadRequest(MemLocation.M, 0, 4));
            Assert.Equal(new List<ushort> { 0x0001 }, values);

            // The step relay S is a bit area too.
            await plc.SendRequestAsync(Request.CreateWriteRequest(MemLocation.S, 1, 1, [1]));
            Assert.Equal(new List<ushort> { 0x0001 }, await plc.SendRequestAsync(Request.CreateReadRequest(MemLocation.S, 0, 4)));
        }

        [Fact]
        public async Task SeveralBitsFromAnOddAddressAreEachWritten()
        {
            using var simulator = new PlcSimulator().Start();
            using var plc = new Plc();
            await plc.InitAsync(IPAddress.Loopback, simulator.Port);

            await plc.SendRequestAsync(Request.CreateWriteRequest(MemLocation.Out, 11, 3, [1, 0, 1]));

            Assert.Equal(new ushort[] { 1, 0, 1 }, new uint[] { 11, 12, 13 }.Select(a => simulator[(byte)MemLocation.Out, a]));
        }

        [Fact]
        public async Task AnEndCodeFromThePlcBecomesAnSlmpException()
        {
            using var simulator = new PlcSimulator { Capacity = 50 }.Start();
            using var plc = new Plc();
            await plc.InitAsync(IPAddress.Loopback, simulator.Port);

            var error = await Assert.ThrowsAsync<SlmpException>(() => plc.SendRequestAsync(Request.CreateReadRequest(MemLocation.D, 49, 2)));
            Assert.Contains("C056", error.Message);
        }

        [Fact]
        public void RequestsOutsideTheFrameLimitsAreRefused()
        {
            Assert.Throws<ArgumentException>(() => Request.CreateReadRequest(MemLocation.D, 0x1000000, 1));
            Assert.Throws<ArgumentException>(() => Request.CreateReadRequest(MemLocation.D, 0, 0));
            Assert.Throws<Exception>(() => Request.CreateWriteRequest(MemLocation.In, 0, 1, [256]));
        }
    }
}
