using System;
using System.IO;
using PaddyDotNet.XKeys;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PaddyDotNet.Tests
{
    public class DriverTests
    {
        [Fact]
        public void InitializeFindsTheKeypadOrAnswers102()
        {
            Environment.SetEnvironmentVariable("PADDY_XKEYS", null);
            Assert.Equal(102, new Driver().Initialize());

            string keypad = Path.GetTempFileName();
            File.WriteAllText(keypad, "0x2A7\n");
            Environment.SetEnvironmentVariable("PADDY_XKEYS", keypad);
            Assert.Equal(0, new Driver().Initialize());
        }
    }
}
