using System;

namespace abstractState
{
  public class SurfaceOpsSetBellows : StateBase  
  {
    private Action currentAction;

    private enum Action
    {
      setBellows = 1,
      lastAction,
      size = lastAction //this is for easy indexing of an array
    }

    public SurfaceOpsSetBellows(string name)
    {
      
      stateName.Clear();
      stateName.Append(name);

      ECTimeout = 60000; //this is in ms
    }

    public override int doStateEntryActions()
    {
      StateBase.basicStateEntry();

      EngrLogger.quickWTC("Inflating bellows to SOps positino");

      currentAction = Action.setBellows;

      return successState;
    }

    public override int doStateActions()
    {
      switch (currentAction)
      {
        case Action.setBellows:
          ActionReturn = surfaceOpsSetBellows();
          break;

        case Action.lastAction:
          break;
      }

      currentAction = (Action)checkReturn(ActionReturn, (int)currentAction);
      return successState;
    }

    public override Program.CPFStates checkEvents()
    {

      // Profile 1 goes to the pre-mission wait and later profiles go to the data dump. A profile
      // number of 0 or less keeps the state looping until it times out.
      if (currentAction == Action.lastAction && Program.ProfileNumber ==1) return Program.CPFStates.preMissionDelay;

      else if (currentAction == Action.lastAction && Program.ProfileNumber > 1) return Program.CPFStates.dumpCPData;

      else return Program.CPFStates.surfaceOpsSetBellows;
    }

    public override int doExitActions(bool timedOut)
    {
      //"doExitActions" next state is the result of checkEvents (which will be the next state in the state machine)

      if (timedOut)
      {
        StateBase.basicStateExit(true);
      }
      else
      {
        StateBase.basicStateExit(false);
      }

      return successState;
    }
    /// <summary>
    /// A timeout leads straight to surfaceOps, skipping the dump and the pre-mission wait.
    /// </summary>
    public override Program.CPFStates doTimeoutAction()
    {
      /*CPF state when time out occurs */
      return Program.CPFStates.surfaceOps;
    }

    public override int handleErrors(int returnVal, int currentAction)
    {

      return returnVal;
    }

    #region private methods
    static private int surfaceOpsSetBellows()
    {
      // Returns lastAction at once, ending the state on its first pass.
      EngrLogger.quickWTC("Pretned bellows inside limits");
      return (int)Action.lastAction;

    }


    #endregion

  }
}
