using System;

namespace abstractState
{
  public class SurfaceOps : StateBase 
  {

    private Action currentAction;

    /// <summary>
    /// Nothing here ever sets these two flags true, so the timeSynced &amp;&amp; telemetryDone exit
    /// in checkEvents is never taken.
    /// </summary>
    private static bool timeSynced = false;
    private static bool telemetryDone = false;


    private enum Action
    {
      sendSBDD2 = 1,
      readGpsI2C,
      sendCSQ,
      loadSBDWT,
      sendSBDI,
      lastAction,
      size = lastAction //this is for easy indexing of an array
    }

    public SurfaceOps(string name)
    {

      stateName.Clear();
      stateName.Append(name);

      ECTimeout = 600000; //this is in ms
    }

    public override int doStateEntryActions()
    {
      StateBase.basicStateEntry();
      currentAction = Action.sendSBDD2;
      // Sensor sampling starts on entry, not within the action sequence, so it runs once per visit
      // to this state.
      Optode.doSample(); //start optode sampling when on the surface
      FLBB.sendRunCmd(); //start flbb sampling on the surface
      
      return successState;
    }

    public override int doStateActions()
    {
      switch (currentAction)
      {
        case Action.sendSBDD2:
          ActionReturn = sendSBDD2();
          break;
        case Action.readGpsI2C:
          ActionReturn = readGPSI2C();
          break;
        case Action.sendCSQ:
          ActionReturn = sendCSQ();
          break;
        case Action.loadSBDWT:
          ActionReturn = loadSBDWT();
          break;
        case Action.sendSBDI:
          ActionReturn = sendSBDI();
          break;

        // After the last action the sequence starts over; ActionReturn still holds the previous
        // step's lastAction, so it is cleared for checkReturn below to keep sendSBDD2.
        case Action.lastAction:
          currentAction = Action.sendSBDD2;
          ActionReturn = 0;
          break;
      }

      currentAction = (Action)checkReturn(ActionReturn, (int)currentAction);
      return successState;

    }

    public override Program.CPFStates checkEvents()
    {
      //30Jun2014 Note: this is used in all states - when the surface command flag is given, CPF always transitions to the ascent retract state
      if (SV.SurfaceOpsGo)
      {
        return Program.CPFStates.ABRetractFast;
      }
      else if (SV.SORecoveryMode) //in recovery mode, the CP never sends run/stop commands for its surface operations - ignore JISONS run/stop events and survive surface ops
      {
        return Program.CPFStates.surfaceOps;
      }
      else if (timeSynced && telemetryDone) //30June2014 this timeycNec flag is always false - if can't get time from GPS and from iridium, wait for CPF timeout (above) to occur
      {
        return Program.CPFStates.ABRetractFast;
      }
      else return Program.CPFStates.surfaceOps;

    }

    public override Program.CPFStates doTimeoutAction()
    {
      /*CPF state when time out occurs */
      if (SV.SORecoveryMode)
        return Program.CPFStates.surfaceOps;
      else            
        return Program.CPFStates.ABRetractFast;
    }

    public override int doExitActions(bool timedOut)
    {
      if (timedOut)
      {
        StateBase.basicStateExit(true);
        timeSynced = false;
        telemetryDone = false;
        // Cleared so that a stale go flag does not send the next surfaceOps or preMissionDelay
        // visit straight on.
        SV.SurfaceOpsGo = false; //because if this is clear, the state does not exit using checkFlags above
      }
      else
      {
        StateBase.basicStateExit(false);
      }
      return successState;
    }

    /// <summary>
    /// A modem or GPS step that fails is tried again on the next pass.
    /// </summary>
    public override int handleErrors(int returnVal, int currentAction)
    {
      return currentAction;
    }


    #region private methods
    static private int sendSBDD2()
    {
      if (IModem.sendSBDD2() > 0) return (int)Action.readGpsI2C;

      else return -1;
    }

    static private int readGPSI2C()
    {
      if (EVK7GPS.readI2C() > 0) return (int)Action.sendCSQ;
      else return -1;
    }


    static private int sendCSQ()
    {
      if (IModem.sendCSQ() > 0)
      {
        return (int)Action.loadSBDWT;
      }
      else return -1;
    }

    static private int loadSBDWT()
    {
      if (IModem.loadSBDWT() > 0)
      {
        return (int)Action.sendSBDI;
      }
      else return -1;
    }

    static private int sendSBDI()
    {
      if (IModem.sendSBDI() > 0)
      {
        return (int)Action.lastAction;
      }
      else return -1;
    }

    #endregion


  }
}
