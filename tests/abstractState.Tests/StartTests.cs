/*
 * Checks the firmware's start-up against its engineering log and mission tables, once as a
 * separate dotnet process and once inside the test process. StartFloat launches the built firmware
 * through a Bench and returns only after its captured output shows entry to AB Set Slow, so
 * whatever the tests read afterwards covers start-up up to that state. The in-process tests call
 * EngrLogger and Mission directly and read the log back through ReadLog. Mission's tables are
 * static, so each test that changes them sets mission60mHold8 again in a finally block.
 */
using System.Diagnostics;
using System.Text;
using Xunit;

namespace abstractState.Tests;

/// <summary>
/// The firmware started as stubs/run-float.sh starts it, and the log, missions and mission files
/// its start rests on.
/// </summary>
public class StartTests
{
    /// <summary>
    /// Path of the built firmware assembly beside the test assembly, handed to dotnet as its
    /// argument.
    /// </summary>
    static readonly string Firmware = Path.Combine(AppContext.BaseDirectory, "abstractState.dll");

    /// <summary>Starts the built firmware in the bench's folder and waits until it is in "AB Set Slow".</summary>
    internal static Process StartFloat(Bench bench, StringBuilder output)
    {
        var firmware = bench.Run("dotnet", Firmware, output);
        // Polls the captured output under a lock on the builder, so each check reads it whole; the
        // wait ends at the first AB Set Slow state-entry line.
        Bench.WaitUntil(() => { lock (output) return output.ToString().Contains("AB Set Slow\tState Entry"); }, 60);
        return firmware;
    }

    internal static string[] ReadLog()
    {
        // FileShare.ReadWrite lets this open succeed while another handle still has the log open
        // for writing.
        using var log = new FileStream(EngrLogger.fileName.ToString(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        // Rows end in CR LF, so the split leaves an empty last element and the newest row is [^2].
        return new StreamReader(log).ReadToEnd().Split("\r\n");
    }

    [Fact]
    public void StartedFloatLogsItsWayToABSetSlowOnTheCard()
    {
        using var bench = new Bench();
        StartFloat(bench, new StringBuilder()).Kill(true);

        // Single fails unless the card folder holds exactly one file.
        var lines = File.ReadAllText(Directory.GetFiles(Path.Combine(bench.Dir, "SD")).Single()).Split("\r\n");
        Assert.StartsWith("Date\tTime\tState\tComment\tPressure\t", lines[0]);
        Assert.Equal("", lines[^1]);
        // Every row between the header and the empty tail must have exactly four tab-separated
        // fields: a dd-month-yyyy date, a time with milliseconds, a state and a comment.
        Assert.All(lines[1..^1], line => Assert.Matches(@"^\d\d-\w+-\d{4}\t\d\d:\d\d:\d\d\.\d{3}\t[^\t]+\t[^\t]+$", line));
        Assert.Contains(lines, line => line.EndsWith("\tPlatVel/Pressure PID K = 80  0.6"));
        Assert.Contains(lines, line => line.EndsWith("\tAscend table 14 Pressure, PV, Park Time, sample list: 8, 0.100, 00:02:00, 7"));
        Assert.EndsWith("\tAB Set Slow\tState Entry", lines[^2]);
    }

    [Fact]
    public void WithNoCardTheFloatStillRunsAndItsRowsSayNoSD()
    {
        using var bench = new Bench(withSD: false);
        var output = new StringBuilder();
        StartFloat(bench, output).Kill(true);

        // Keeps only console lines with a tab before AB Set, the state rows, each of which must
        // start with No SD.
        var rows = output.ToString().Split('\n').Where(line => line.Contains("\tAB Set ")).ToArray();
        Assert.Contains("***Exception mounting SD card", output.ToString());
        Assert.NotEmpty(rows);
        Assert.All(rows, row => Assert.StartsWith("No SD: ", row));
    }

    [Fact]
    public void ColumnPairsFillTheirColumnsUnderTheHeader()
    {
        // Read only to set up the shared in-process bench before the logger is used.
        _ = InProcessFloat.Bench;
        var when = new DateTime(2026, 3, 7, 9, 5, 2, 250);
        // Arguments come as column-number and value pairs; the null state is expected to be logged
        // as AB Set Slow, and the CR LF ending the GPS bytes as two spaces.
        EngrLogger.writeToColumns((int)EngrLogger.ColumnNums.dateTime, when, (int)EngrLogger.ColumnNums.state, null,
            (int)EngrLogger.ColumnNums.comment, "pairs", (int)EngrLogger.ColumnNums.pressure, 12.5,
            (int)EngrLogger.ColumnNums.GPS, Encoding.ASCII.GetBytes("$GPGGA,1\r\n"));

        var lines = ReadLog();
        var header = lines[0].Split('\t');
        var row = lines[^2].Split('\t');
        string Column(string name) => row[Array.IndexOf(header, name)];
        // Empty columns are still written, so the row has as many fields as the header.
        Assert.Equal(header.Length, row.Length);
        Assert.Equal(when.ToString("dd-MMM-yyyy"), Column("Date"));
        Assert.Equal("09:05:02.250", Column("Time"));
        Assert.Equal("AB Set Slow", Column("State"));
        Assert.Equal("pairs", Column("Comment"));
        Assert.Equal(12.5.ToString("f6"), Column("Pressure"));
        Assert.Equal("$GPGGA,1  ", Column("GPS"));
        Assert.Equal("", Column("Bel Pos"));
    }

    [Fact]
    public void BuiltInMissionsFillTheirTablesAndLogThem()
    {
        _ = InProcessFloat.Bench;
        try
        {
            Mission.createMission(Mission.Missions.mission60mNoHold);
            Mission.upMission();
            // 60 down to 20 in steps of 5, then 18 to 0 in steps of 2: nineteen rows.
            var ladder = new float[] { 60, 55, 50, 45, 40, 35, 30, 25, 20, 18, 16, 14, 12, 10, 8, 6, 4, 2, 0 };
            Assert.Equal(ladder, Mission.ascendTable.Select(row => row.pressure));
            Assert.All(Mission.ascendTable, row => Assert.Equal(TimeSpan.Zero, row.parkTime));
            Assert.Contains(ReadLog(), line => line.EndsWith("\tPressure table 0 Pressure, PV, Park Time, sample list: 60, 0.100, 00:05:00, 7"));

            Mission.createMission(Mission.Missions.mission60mHold8);
            Assert.Equal(ladder, Mission.ascendTable.Select(row => row.pressure));
            // Hold8 keeps the same ladder and adds a park time only at the 8 row.
            Assert.Equal(new float[] { 8 }, Mission.ascendTable.Where(row => row.parkTime > TimeSpan.Zero).Select(row => row.pressure));
        }
        finally
        {
            Mission.createMission(Mission.Missions.mission60mHold8);
        }
    }

    [Fact]
    public void TheReadmesMissionFileOnTheCardFillsTheTables()
    {
        var bench = InProcessFloat.Bench;
        // The README sits five folders above the test output; its first json code block becomes
        // the mission file.
        var readme = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../../README.md"));
        var example = readme.Split("```json")[1].Split("```")[0];
        File.WriteAllText(Path.Combine(bench.Dir, "SD", Program.missionFileName.ToString()), example);
        try
        {
            Mission.loadMissionFromSD();
            Assert.False(Mission.recoveryMode);
            Assert.Equal(TimeSpan.FromSeconds(30), Mission.parkSamplePeriod);
            Assert.Equal(new float[] { 40 }, Mission.descendTable.Select(row => row.pressure));
            Assert.Equal(TimeSpan.FromMinutes(10), Mission.descendTable[0].parkTime);
            Assert.Equal(new float[] { 20, 10, 0 }, Mission.ascendTable.Select(row => row.pressure));
            Assert.Equal(new[] { 0.05f, 0.1f, 0.1f }, Mission.ascendTable.Select(row => row.PV));
            Assert.Equal(new byte[] { 7, 3, 7 }, Mission.ascendTable.Select(row => row.sampleList));
            Assert.Equal(TimeSpan.FromHours(1), Mission.ascendTable[1].parkTime);
        }
        finally
        {
            Mission.createMission(Mission.Missions.mission60mHold8);
        }
    }
}
