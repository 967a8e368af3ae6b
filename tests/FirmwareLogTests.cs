/*
 * Runs the FirmwareLog example program under the firmware runner in stubs/firmware and compares
 * everything it prints with a fixed transcript of log batches, buffer resizing and channel levels.
 * A nonzero exit code fails the test, with the captured error text as the message.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class FirmwareLogTests
    {
        [Fact]
        public void TheExampleRunsOnTheFirmwareStandIn()
        {
            // tests/bin/<configuration>/net10.0/ → the example built in the same configuration.
            var output = new DirectoryInfo(AppContext.BaseDirectory);
            // Four parent hops go from net10.0 through the configuration folder, bin and tests up
            // to the root; output.Parent.Name is the configuration, so the example is taken from
            // the same build configuration.
            var root = output.Parent.Parent.Parent.Parent.FullName;
            var program = Path.Combine(root, "examples", "FirmwareLog", "bin", output.Parent.Name, "net48", "FirmwareLog.exe");
            // The program path is quoted so that a root containing spaces still reaches the runner
            // as one argument.
            var start = new ProcessStartInfo(Path.Combine(root, "stubs", "firmware", "firmware"), $"\"{program}\"")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            using var firmware = Process.Start(start);
            var printed = firmware.StandardOutput.ReadToEnd();
            var errors = firmware.StandardError.ReadToEnd();
            firmware.WaitForExit();

            Assert.True(firmware.ExitCode == 0, errors);
            // Lines are joined with \n and the final empty entry adds a trailing newline, so the
            // printed text must match exactly, line endings included.
            Assert.Equal(string.Join("\n",
                "first batch:",
                "  [motion] Normal: arm homed",
                "  [motion] Warning: joint 2 near its limit",
                "  next index: 2",
                "second batch:",
                "  [power] Error: battery low",
                "  next index: 3",
                "buffer size: 2",
                "kept after resizing:",
                "  [motion] Warning: joint 2 near its limit",
                "  [power] Error: battery low",
                "  next index: 3",
                "channels:",
                "  motion: Warning",
                "  power: Undefined",
                "kept at the channel levels:",
                "  [motion] Warning: joint 3 stalled",
                "  next index: 4",
                ""), printed);
        }
    }
}
