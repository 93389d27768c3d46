/*
 * Holds the instrument idle before a mission: its one wait step always returns itself, so each
 * pass stays on wait, and checkEvents leaves for surfaceOps only once SV.SurfaceOpsGo is set. The
 * timeout also leads to surfaceOps.
 */
using System;

namespace abstractState
{
  public class PreMissionDelay : StateBase 
  {
    
    private Action currentAction;

    private enum Action
    {
      wait = 1,
      lastAction,
      size = lastAction //this is for easy indexing of an array
    }

    public PreMissionDelay(string name)
    {

      stateName.Clear();
      stateName.Append(name);

      // 900000 ms is 15 minutes of waiting at most.
      ECTimeout = 900000; //this is in ms
    }

    public override int doStateEntryActions()
    {
      StateBase.basicStateEntry();

      currentAction = Action.wait;

      return successState;
    }

    public override int doStateActions()
    {
      switch (currentAction)
      {

        case Action.wait:
          // wait returns the wait action itself, so the state keeps waiting until
          // SurfaceOpsGo or the timeout.
          ActionReturn = wait();
          break;

        case Action.lastAction:
          // wait never returns lastAction, but if reached the state is sent back to wait;
          // ActionReturn is 0 or wait here, so checkReturn keeps wait.
          currentAction = Action.wait;
          break;
      }

      currentAction = (Action)checkReturn(ActionReturn, (int)currentAction);
      return successState;

    }

    public override Program.CPFStates checkEvents()
    {
        // Checked on every pass, so the state ends on the first pass after the flag is set.
        if (SV.SurfaceOpsGo)
            return Program.CPFStates.surfaceOps;

        else return Program.CPFStates.preMissionDelay;

    }

    public override int doExitActions(bool timedOut)
    {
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
    public override Program.CPFStates doTimeoutAction()
    {
        return Program.CPFStates.surfaceOps;
    }

    public override int handleErrors(int returnVal, int currentAction)
    {
      return returnVal;
    }


    #region private methods
    static private int wait()
    {
      // Never 0 or negative, so checkReturn never repeats by 0 or reaches handleErrors from this
      // state.
      return (int)Action.wait;
    }


    #endregion

  }
}
