using System.Text;
using Xunit;

namespace abstractState.Tests;

/// <summary>
/// What the operator does on the PC's end of the console link: typed commands, and files uploaded
/// to the PC's XMODEM receiver (lrzsz's rx).
/// </summary>
public class ConsoleTests
{
    [Fact]
    public void GetdirTypedOnTheConsoleListsTheCardsFiles()
    {
        using var bench = new Bench();
        var firmware = StartTests.StartFloat(bench, new StringBuilder());
        try
        {
            bench.StartReading();
            bench.Type("GETDIR\n");
            bench.Type("$GETDIR and more than 15 bytes\n");
            Thread.Sleep(3000);
            Assert.DoesNotContain("File ID = ", bench.Console);

            bench.Type("$GETDIR\n");
            var log = Directory.GetFiles(Path.Combine(bench.Dir, "SD")).Single();
            Bench.WaitUntil(() => bench.Console.Contains("File ID = 9 File Name = " + log + "  Creation Date = "), 10);
            Assert.Contains("Processing GETDIR Console message", bench.Console);

            // More bytes at once than the console's 64-byte read buffer.
            bench.Type(new string('x', 100) + "$GETDIR\n");
            Bench.WaitUntil(() => bench.Console.Split("File ID = 9 ").Length == 3, 10);
            Assert.False(firmware.HasExited);
        }
        finally
        {
            firmware.Kill(true);
        }
    }

    /// <summary>
    /// Uploads the data from the card with uploadDataFile to rx on the PC's end (with -c it asks for
    /// CRC-16, without for the checksum), and returns what rx received.
    /// </summary>
    static byte[] Upload(byte[] data, string name, string rxOptions = "-c")
    {
        var bench = InProcessFloat.Bench;
        var file = Path.Combine(bench.Dir, "SD", name);
        File.WriteAllBytes(file, data);
        bench.StopReading();
        try
        {
            var rx = bench.Run("sh", "-c \"exec rx " + rxOptions + " received-" + name + " < pc > pc\"");
            BTConsole.uploadDataFile(new StringBuilder(file));
            Assert.True(rx.WaitForExit(30000));
            Assert.Equal(0, rx.ExitCode);
        }
        finally
        {
            bench.StartReading();
        }
        return File.ReadAllBytes(Path.Combine(bench.Dir, "received-" + name));
    }

    static void AssertReceived(byte[] data, byte[] received)
    {
        Assert.Equal(0, received.Length % 1024);
        Assert.InRange(received.Length - data.Length, 0, 1023);
        Assert.Equal(data, received[..data.Length]);
        Assert.All(received[data.Length..], b => Assert.Equal(0x1A, b));
    }

    [Theory]
    [InlineData("-c")]
    [InlineData("")]
    public void FileUnder512KBArrivesWhole(string rxOptions)
    {
        var data = new byte[100000];
        new Random(1).NextBytes(data);
        AssertReceived(data, Upload(data, "whole" + rxOptions + ".bin", rxOptions));
    }

    [Fact]
    public void FileOver512KBArrivesWholeThroughThePieces()
    {
        var data = new byte[600000];
        new Random(2).NextBytes(data);
        AssertReceived(data, Upload(data, "pieces.bin"));
    }

    [Fact]
    public void UploadWithNoReceiverFailsAndTheConsoleTakesCommandsAgain()
    {
        var bench = InProcessFloat.Bench;
        var file = Path.Combine(bench.Dir, "SD", "unsent.bin");
        File.WriteAllBytes(file, new byte[5000]);
        var start = bench.Console.Length;

        BTConsole.uploadDataFile(new StringBuilder(file));
        Bench.WaitUntil(() => bench.Console[start..].Contains("File Upload Failed"), 5);
        bench.Type("$GETDIR\n");
        Bench.WaitUntil(() => bench.Console[start..].Contains("File ID = "), 10);
    }
}
