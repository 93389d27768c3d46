/*
 * Starts each profile in a single pass: entry clears SV.PressureTableNum, the first doStateActions
 * pass increments Program.ProfileNumber and returns lastAction, and checkEvents then moves to
 * surfaceOpsSetBellows, the same state a timeout leads to.
 */
using System;

namespace abstractState
{
  public class InitProfile : StateBase 
  {

    private Action currentAction;

    private enum Action
    {
      incrementProfile = 1,
      lastAction,
      size = lastAction //this is for easy indexing of an array
    }

    public InitProfile(string name)
    {
      
      stateName.Clear();
      stateName.Append(name);

      ECTimeout = 10000; //this is in ms
    }

    public override int doStateEntryActions()
    {
      StateBase.basicStateEntry();

      currentAction = Action.incrementProfile;
      // Reset on every entry, before the profile number is incremented.
      SV.PressureTableNum = 0;
      return successState;
    }

    public override int doStateActions()
    {
      switch (currentAction)
      {
        case Action.incrementProfile:
          ActionReturn = incrementProfileNum();
          break;

        // ActionReturn still holds lastAction from incrementProfileNum, so checkReturn keeps the
        // state here.
        case Action.lastAction:
          break;
      }

      currentAction = (Action)checkReturn(ActionReturn, (int)currentAction);
      return successState;
    }

    public override Program.CPFStates checkEvents()
    {
      if (currentAction == Action.lastAction) return Program.CPFStates.surfaceOpsSetBellows;

      else return Program.CPFStates.initProfile;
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
      /*CPF state when time out occurs */

      return Program.CPFStates.surfaceOpsSetBellows;
    }

    public override int handleErrors(int returnVal, int currentAction)
    {
      return returnVal;
    }

    #region private helper methods

    static private int incrementProfileNum()
    {

      // Runs once per entry; SurfaceOpsSetBellows later picks preMissionDelay when this is 1 and
      // dumpCPData when it is above 1.
      Program.ProfileNumber++;
      
      return (int)Action.lastAction;
    }


    #endregion

  }
}
