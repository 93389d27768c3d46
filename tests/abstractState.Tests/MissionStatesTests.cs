using Xunit;
using static abstractState.Program.CPFStates;

namespace abstractState.Tests;

/// <summary>
/// The mission states as Program's loop runs them, with SV.Pressure set by the test as the CTD
/// would set it.
/// </summary>
public class MissionStatesTests
{
    static readonly TimeSpan hold = TimeSpan.FromSeconds(5);

    /// <summary>
    /// From "AB Set Slow", on the hold-at-8 mission with its holds cut to 5 s, sets SV.Pressure from
    /// the float's state every 100 ms and records each state entered, until the float is back in
    /// "AB Set Slow" after the given number of profiles. <paramref name="mission"/> may change the
    /// mission first.
    /// </summary>
    static List<(Program.CPFStates state, DateTime at)> Run(int profiles, Func<Program.CPFStates, double, double> pressure, Action mission = null)
    {
        _ = InProcessFloat.Bench;
        Bench.WaitUntil(() => Program.CurrentState == Program.CPFStates.ABRetractSlow, 60);
        Mission.createMission(Mission.Missions.mission60mHold8);
        Mission.descendTable[0].parkTime = hold;
        Mission.ascendTable[14].parkTime = hold;
        mission?.Invoke();
        var states = new List<(Program.CPFStates state, DateTime at)>();
        var end = DateTime.Now.AddSeconds(90 * profiles);
        try
        {
            while (states.Count(s => s.state == Program.CPFStates.ABRetractSlow) <= profiles)
            {
                var state = Program.CurrentState;
                if (states.Count == 0 || states[^1].state != state)
                    states.Add((state, DateTime.Now));
                Assert.True(DateTime.Now < end, "stuck after " + string.Join(", ", states.Select(s => s.state)));
                SV.Pressure = pressure(state, SV.Pressure);
                Thread.Sleep(100);
            }
        }
        finally
        {
            SV.Pressure = double.NaN;
        }
        return states;
    }

    /// <summary>
    /// Sinks at 20 dbar/s to 40 dbar, then rises at 2 dbar/s, slowing to 0.3 dbar/s from 9 to 7.5
    /// dbar so that the 8 dbar row's band is seen; still in every other state.
    /// </summary>
    static double Profile(Program.CPFStates state, double pressure) => state switch
    {
        Program.CPFStates.ABRetractSlow => 0.5,
        descend => Math.Min(pressure + 2, 40),
        ascend => pressure > 9 || pressure < 7.5 ? pressure - 0.2 : pressure - 0.03,
        _ => pressure,
    };

    static TimeSpan Held(List<(Program.CPFStates state, DateTime at)> states, int i) => states[i + 1].at - states[i].at;

    static void AssertHeld(List<(Program.CPFStates state, DateTime at)> states, int i)
    {
        Assert.True(Held(states, i) >= hold - TimeSpan.FromMilliseconds(200), InProcessFloat.Name(states[i].state) + " held " + Held(states, i));
    }

    [Fact]
    public void ProfileRunsFromTheAnchorThroughTheParkAt8ToTheSurface()
    {
        var states = Run(1, Profile);

        Assert.Equal(new[] { "AB Set Slow", "Descend", "Anchor", "Start CP Mode", "DeAnchor", "Ascend", "Park", "Ascend",
            "Init Profile", "Surface Ops Set Bellows", "Dump CP Data", "Surface Ops", "AB Set Fast", "AB Set Slow" },
            states.Select(s => InProcessFloat.Name(s.state)));
        AssertHeld(states, 2);
        AssertHeld(states, 6);
    }

    [Fact]
    public void SecondAnchorIsNotEndedByTheFirstAnchorsTimer()
    {
        // Surfacing straight from the anchor gives two anchors in quick succession.
        var states = Run(2, (state, pressure) => state is startCPMode or ascend ? 1 : Profile(state, pressure));

        var anchors = Enumerable.Range(0, states.Count).Where(i => states[i].state == anchor).ToList();
        Assert.Equal(2, anchors.Count);
        anchors.ForEach(i => AssertHeld(states, i));
    }

    [Fact]
    public void StateWhosePassThrowsGoesToTheStateItsTimeoutActionNames()
    {
        // With the ascend table emptied in Start CP Mode, Ascend's first pass throws at once, at
        // 40 dbar, and the float goes on to the Init Profile that Ascend's doTimeoutAction names.
        var states = Run(1, (state, pressure) =>
        {
            if (state == startCPMode)
                Mission.ascendTable = new PressureTable[0];
            return Profile(state, pressure);
        });

        Assert.Equal(new[] { startCPMode, deAnchor, initProfile, surfaceOpsSetBellows },
            states.Skip(3).Select(s => s.state).Where(state => state != ascend).Take(4));
        var log = StartTests.ReadLog();
        var entry = Array.FindLastIndex(log, line => line.EndsWith("\tInit Profile\tState Entry"));
        Assert.EndsWith("\tAscend\tState Entry", log[entry - 1]);
    }

    [Fact]
    public void AscendPastItsTablesLastRowLeavesNormallyForInitProfile()
    {
        // The table ends at 6 dbar, above the surface.
        Run(1, Profile, () => Mission.ascendTable = Mission.ascendTable[..^3]);

        var log = StartTests.ReadLog();
        var entry = Array.FindLastIndex(log, line => line.EndsWith("\tInit Profile\tState Entry"));
        Assert.EndsWith("\tAscend\tNormal state exit", log[entry - 1]);
    }

    [Fact]
    public void PressureFilterGivesNoVelocityWhenSteadyAndASignedRateOnARamp()
    {
        SBE41.LPFResults results = default;
        for (int i = 0; i < 10; i++)
            results = SBE41.LPFPressure(5);
        Assert.Equal(0, results.LPFVel, 9);
        Assert.Equal(0, results.LPFAcc, 9);
        Assert.Equal(5, results.pressureAverage, 9);
        Assert.Equal(0, results.pressureVariance, 9);

        // Sinking 0.3 dbar a sample, 0.1 dbar/s at the CTD's 3 s sample period.
        for (int i = 1; i <= 20; i++)
            results = SBE41.LPFPressure(5 + 0.3 * i);
        Assert.True(double.IsFinite(results.LPFVel) && results.LPFVel < 0, "velocity " + results.LPFVel);
        Assert.Equal(-0.1, results.diffVel, 9);
        Assert.Equal(0, results.LPFAcc, 9);
        Assert.Equal(5 + 0.3 * 17, results.pressureAverage, 9);
    }
}
