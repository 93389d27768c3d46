/*
 * Defines what every state implements, namely entry, per-pass actions, event check, exit, timeout
 * target and error handling, along with the static pieces states share: the ActionReturn slot, the
 * sbTemp buffer, and the entry, exit and return-checking helpers. A state stores each step's
 * result in ActionReturn and passes it with its current action to checkReturn, which picks the
 * next action.
 */
using System.Text;


namespace abstractState
{
  public abstract class StateBase
  {
    protected const int successState = 1;

    public readonly StringBuilder stateName = new StringBuilder(32); //string for naming the state for easy human reading of print statements and debugging

    public abstract int doStateEntryActions();
    public abstract int doStateActions();
    public abstract Program.CPFStates checkEvents();
    public abstract int doExitActions(bool timedOut);
    public abstract Program.CPFStates doTimeoutAction();
    public abstract int handleErrors(int returnVal, int currentAction);

    private int _ECTimeout;
    public int ECTimeout
    {
      get { return this._ECTimeout; }
      protected set { this._ECTimeout = value; }
    }

    private static int _profileNum;
    public static int ProfileNum
    {
      get { return StateBase._profileNum; }
      protected set { StateBase._profileNum = value; }
    }

    /// <summary>
    /// Static, so a single slot is shared by all states; basicStateEntry zeroes it on each entry.
    /// </summary>
    private static int _actionReturn = 0;
    public static int ActionReturn
    {
      get { return StateBase._actionReturn; }
      protected set { StateBase._actionReturn = value; }
    }

    private static bool _dumpCPData;
    public static bool DumpCPData
    {
      get { return StateBase._dumpCPData; }
      protected set { StateBase._dumpCPData = value; }
    }

    /// <summary>
    /// One buffer shared by all states; each shown use clears it before appending.
    /// </summary>
    protected static StringBuilder sbTemp = new StringBuilder(128);

    /// <summary>
    /// Called first in every state's entry; it clears ActionReturn so a leftover value from the
    /// previous state makes checkReturn keep the new state's first action. A state that wants
    /// stuck-pressure checks off, as DumpCPData does, must set that after this call.
    /// </summary>
    protected static int basicStateEntry()
    {
      EngrLogger.quickWTC("State Entry");
      Elmo.stopMotor();
      SV.RunPVPID = false;
      SV.CheckStuckPressure = true;
      ActionReturn = 0;
      return successState;
    }
    /// <summary>
    /// A timed-out exit only logs; a normal exit also turns stuck-pressure checking back on and
    /// stops the motor.
    /// </summary>
    protected static int basicStateExit(bool timedOut)
    {
      if (timedOut)
      {
        EngrLogger.quickWTC("State timed out");
      }
      else
      {
        EngrLogger.quickWTC("Normal state exit");
        SV.CheckStuckPressure = true;
        Elmo.stopMotor();
      }
      return successState;
    }

    /// <summary>
    /// Positive values are the next action and 0 repeats the current one: returnVal 3 with
    /// currentAction 2 gives 3, and returnVal 0 gives 2. Values below -1 become -1 without calling
    /// handleErrors.
    /// </summary>
    protected static int checkReturn(int returnVal, int currentAction)
    {
      if (returnVal > 0)
      {
        return returnVal;
      }
      else if (returnVal == 0)
      {
        return currentAction;
      }
      else if (returnVal == -1)
      {
        // Most handleErrors return returnVal unchanged, which leaves the action at -1 with no case
        // in the switch; SurfaceOps, whose steps alone return -1, repeats the step that failed.
        return Program.cpfState[(int)Program.CurrentState].handleErrors(returnVal, currentAction);
      }
      else
      {
        return -1;
      }

    }
  }
}
