/*
 * Runs the float's state machine. Main fills cpfState with one object per CPFStates value,
 * initializes buoyancy control, the console, the logger and the mission, and then loops forever
 * over the current state. Each pass runs entry actions only when the state has just changed, then
 * the state's actions and checkEvents, exit actions if checkEvents named another state, then
 * processSQ and a 750 ms sleep. A watchdog installed for each state with its ECTimeout turns an
 * overlong stay into an exception, after which doTimeoutAction names the next state.
 */
using System;
using Microsoft.SPOT;
using System.Threading;

namespace abstractState
{
    public class Program
    {
        /// <summary>
        /// Indexed directly by CPFStates, whose values run from 1 to 15; slot 0 is never filled,
        /// and 16 slots leave room for index 15.
        /// </summary>
        public static StateBase[] cpfState = new StateBase[16];

        /// <summary>
        /// cpfStatesLength equals 16, the size of cpfState.
        /// </summary>
        public enum CPFStates
        {
            initMission = 1,
            initProfile,
            descend,
            ascend,
            surfaceOpsSetBellows,
            surfaceOps,
            preMissionDelay,
            dumpCPData,
            ABRetractFast,
            ABRetractSlow,
            park,
            anchor,
            deAnchor,
            startCPMode,
            emergencyAscend,
            cpfStatesLength
        }

        static private CPFStates m_CurrentState;
        public static CPFStates CurrentState
        {
            get { return m_CurrentState; }
            protected set { m_CurrentState = value; }
        }
        /// <summary>
        /// Set to CurrentState at the end of every pass, so it names the previous state only during
        /// a state's first pass.
        /// </summary>
        static private CPFStates m_PastState;
        public static CPFStates PastState
        {
            get { return m_PastState; }
            protected set { m_PastState = value; }
        }
        static private CPFStates m_NextState;
        public static CPFStates NextState
        {
            get { return m_NextState; }
            protected set { m_NextState = value; }
        }
        static int profileNumber = 0;

        public static int ProfileNumber
        {
            get { return profileNumber; }
            set { profileNumber = value; }
        }

        static System.Text.StringBuilder sbTemp = new System.Text.StringBuilder(128);
        public static System.Text.StringBuilder missionFileName = new System.Text.StringBuilder("mission60mWithHoldAt6.mis");

        /// <summary>
        /// Filled elsewhere; processSQ empties it on every pass of the state loop.
        /// </summary>
        public static StructQueue sQueue = new StructQueue();
        static StructQueue.qStruct qStructure = new StructQueue.qStruct();

        // Gains and limits for the platform velocity and pressure PIDs run by the Elmo.
        public static PID pVPID = new PID(configFile.KPlatVel, configFile.TiPlatVel, configFile.TdPlatVel, configFile.TfPlatVel,
            configFile.TtPlatVel, configFile.BPlatVel, configFile.uLowPlatVel, configFile.uHighPlatVel, configFile.hPlatVel);
        public static PID PPID = new PID(configFile.KPressure, configFile.TiPressure, configFile.TdPressure, configFile.TfPressure,
            configFile.TtPressure, configFile.BPressure, configFile.uLowPressure, configFile.uHighPressure, configFile.hPressure);
        
        public static void Main()
        {
            Debug.Print("Program Started");

            cpfState[(int)CPFStates.initMission] = new InitMission("Init Mission");
            cpfState[(int)CPFStates.initProfile] = new InitProfile("Init Profile");
            cpfState[(int)CPFStates.descend] = new Descend("Descend");
            cpfState[(int)CPFStates.ascend] = new Ascend("Ascend");

            cpfState[(int)CPFStates.surfaceOpsSetBellows] = new SurfaceOpsSetBellows("Surface Ops Set Bellows");
            cpfState[(int)CPFStates.surfaceOps] = new SurfaceOps("Surface Ops");
            cpfState[(int)CPFStates.preMissionDelay] = new PreMissionDelay("Pre-Mission Delay");
            cpfState[(int)CPFStates.dumpCPData] = new DumpCPData("Dump CP Data");

            cpfState[(int)CPFStates.ABRetractFast] = new ABRetractFast("AB Set Fast");
            cpfState[(int)CPFStates.ABRetractSlow] = new ABRetractSlow("AB Set Slow");

            cpfState[(int)CPFStates.park] = new Park("Park");
            cpfState[(int)CPFStates.anchor] = new Anchor("Anchor");
            cpfState[(int)CPFStates.deAnchor] = new DeAnchor("DeAnchor");
            cpfState[(int)CPFStates.startCPMode] = new StartCPMode("Start CP Mode");

            cpfState[(int)CPFStates.emergencyAscend] = new EmergencyAscend("Emergency Ascend");

            BuoyancyControl.init();
            BTConsole.OpenConsolePort();

            CurrentState = CPFStates.initMission;
            NextState = CurrentState;
            // 0 is not a CPFStates member, so it differs from initMission, and the first pass runs
            // that state's entry actions.
            PastState = 0;
            EngrLogger.init();
            Mission.createMission(Mission.Missions.mission60mHold8);
            Mission.upMission();

            while (true)
            {
                try
                {
                    //Set Execution Constraint to catch when code is hung in a state.
                    ExecutionConstraint.Install(cpfState[(int)CurrentState].ECTimeout, 0); 
                    Debug.Print("Current state num = "+((int)CurrentState)+" "+cpfState[(int)CurrentState].stateName);
                    // The watchdog covers the whole stay in this state, not a single pass: Park's
                    // 1200000 ms allows 20 minutes, about 1600 passes of at least 750 ms each.
                    do
                    {
                        // A state whose checkEvents names itself keeps running without re-entry.
                        if (PastState != CurrentState)
                            cpfState[(int)CurrentState].doStateEntryActions();
                        cpfState[(int)CurrentState].doStateActions();

                        NextState = cpfState[(int)CurrentState].checkEvents();
                        if (NextState != CurrentState)
                            cpfState[(int)CurrentState].doExitActions(false);

                        processSQ();
                        Thread.Sleep(750);
                        PastState = CurrentState;
                    }
                    while (NextState == CurrentState);
                }
                catch (Exception e)
                {
                    Debug.Print("Need to handle this exception: " + e);
                    // Only a watchdog expiry runs exit actions with timedOut true; any other
                    // exception goes straight to doTimeoutAction with no exit actions.
                    if (e is Microsoft.SPOT.ConstraintException)
                        cpfState[(int)CurrentState].doExitActions(true);
                    // The state doTimeoutAction names is where the machine recovers to.
                    NextState = cpfState[(int)CurrentState].doTimeoutAction();
                }
                // Turns the watchdog off so the next state's Install starts a new constraint with
                // that state's timeout.
                ExecutionConstraint.Install(-1, 0);   //disable watchdog
                // PastState still holds the old state, so the new state's first pass runs its
                // entry actions.
                CurrentState = NextState;
            }

        }

        /// <summary>
        /// Takes every queued record off sQueue. A console "$GETDIR" lists the card's files; every
        /// other record is dropped.
        /// </summary>
        static void processSQ()
        {
            while (sQueue.Count > 0)
            {
                qStructure = sQueue.Dequeue();
                if (qStructure.qRecordType != StructQueue.QRecordType.BTConsole)
                    continue;
                sbTemp.Clear();
                // The bytes are decoded as UTF-8, and the prefix test also matches "$GETDIR"
                // followed by any text.
                sbTemp.Append(System.Text.UTF8Encoding.UTF8.GetChars(qStructure.byteArray));
                if (sbTemp.ToString().StartsWith("$GETDIR"))
                    EngrLogger.getDirectory();
            }
        }
    }
}
