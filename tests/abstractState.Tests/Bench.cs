using System.Diagnostics;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace abstractState.Tests;

/// <summary>
/// A float's working folder in a new temp folder, with SD/ as its card and a socat pseudo-terminal
/// pair as its console link: COM1 for the firmware, pc for the operator's PC.
/// </summary>
sealed class Bench : IDisposable
{
    public readonly string Dir;
    public readonly string Pc;
    readonly Process socat;
    readonly StringBuilder console = new StringBuilder();
    Process reader;

    public Bench(bool withSD = true)
    {
        Dir = Directory.CreateTempSubdirectory("float").FullName;
        Pc = Path.Combine(Dir, "pc");
        if (withSD)
            Directory.CreateDirectory(Path.Combine(Dir, "SD"));
        socat = Run("socat", "pty,raw,echo=0,link=COM1 pty,raw,echo=0,link=pc");
        WaitUntil(() => File.Exists(Path.Combine(Dir, "COM1")) && File.Exists(Pc), 10);
    }

    /// <summary>
    /// Starts a program in the folder, the lines it writes collected in <paramref name="output"/>.
    /// </summary>
    public Process Run(string file, string arguments, StringBuilder output = null)
    {
        var info = new ProcessStartInfo(file, arguments) { WorkingDirectory = Dir, RedirectStandardOutput = true, RedirectStandardError = true };
        var process = Process.Start(info);
        DataReceivedEventHandler collect = (_, e) => { if (output != null) lock (output) output.AppendLine(e.Data); };
        process.OutputDataReceived += collect;
        process.ErrorDataReceived += collect;
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    /// <summary>Reads what the firmware sends to the PC, until StopReading.</summary>
    public void StartReading() => reader = Run("cat", "pc", console);

    public void StopReading()
    {
        reader.Kill();
        reader.WaitForExit();
    }

    public string Console
    {
        get { lock (console) return console.ToString(); }
    }

    /// <summary>Types text on the PC's end of the link.</summary>
    public void Type(string text)
    {
        using var pc = new FileStream(Pc, FileMode.Open, FileAccess.Write);
        pc.Write(Encoding.ASCII.GetBytes(text));
    }

    public static void WaitUntil(Func<bool> condition, double seconds)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out after " + seconds + " s");
            Thread.Sleep(50);
        }
    }

    public void Dispose()
    {
        foreach (var process in new[] { reader, socat })
            if (process != null && !process.HasExited)
                process.Kill();
    }
}

/// <summary>
/// The firmware's Program.Main, started once in this process on a Bench that it keeps, with the
/// console read. It waits in "AB Set Slow" while SV.Pressure is NaN.
/// </summary>
static class InProcessFloat
{
    static readonly Lazy<Bench> bench = new Lazy<Bench>(() =>
    {
        var bench = new Bench();
        AppDomain.CurrentDomain.ProcessExit += (_, _) => bench.Dispose();
        bench.StartReading();
        Directory.SetCurrentDirectory(bench.Dir);
        new Thread(Program.Main) { IsBackground = true }.Start();
        Bench.WaitUntil(() => Program.CurrentState == Program.CPFStates.ABRetractSlow, 60);
        return bench;
    });

    public static Bench Bench => bench.Value;

    public static string Name(Program.CPFStates state) => Program.cpfState[(int)state].stateName.ToString();
}
