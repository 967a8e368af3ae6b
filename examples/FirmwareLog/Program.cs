// The short example of FirmwareApi.Log, run inside the firmware stand-in (stubs/firmware): it adds
// entries on two channels, reads them back in two batches, sets and reads the buffer size, sets
// channel levels, lists the channels and adds one entry below a channel's level and one at it.
using System;
using FirmwareApi.Log;

internal static class Program
{
    private static void Print(LogEntry[] batch, uint next)
    {
        foreach (var entry in batch)
            Console.WriteLine("  [" + entry.Channel + "] " + entry.Level + ": " + entry.Message);
        Console.WriteLine("  next index: " + next);
    }

    private static void Main()
    {
        ILogImplementation log = new FirmwareLog();
        log.Add(new LogEntry("motion", LogLevel.Normal, "arm homed"));
        log.Add(new LogEntry("motion", LogLevel.Warning, "joint 2 near its limit"));
        log.Add(new LogEntry("power", LogLevel.Error, "battery low"));

        uint next;
        Console.WriteLine("first batch:");
        Print(log.Get(0, 2, out next), next);
        Console.WriteLine("second batch:");
        Print(log.Get(next, 2, out next), next);

        log.SetBufferSize(2);
        Console.WriteLine("buffer size: " + log.GetBufferSize());
        Console.WriteLine("kept after resizing:");
        Print(log.Get(0, 10, out next), next);

        log.SetChannel("motion", LogLevel.Warning);
        log.SetChannel("power", LogLevel.Undefined);
        Console.WriteLine("channels:");
        foreach (var channel in log.GetChannels())
            Console.WriteLine("  " + channel.Name + ": " + (LogLevel)channel.Level);

        log.Add(new LogEntry("motion", LogLevel.Debug, "gripper opened"));
        log.Add(new LogEntry("motion", LogLevel.Warning, "joint 3 stalled"));
        Console.WriteLine("kept at the channel levels:");
        Print(log.Get(next, 10, out next), next);
    }
}
