/*
 * Runs the mission-start sequence one step per doStateActions pass: a few passes on the bellows
 * check, then a motor stop, then the SBE41 ds command, the optode getAll command and the FLBB
 * init, one per pass. Each step returns the next Action number, or 0 to repeat itself, and
 * checkReturn turns that into currentAction. Once lastAction is reached, checkEvents moves on to
 * initProfile, which is also where a timeout leads.
 */
using System;

namespace abstractState
{
  public class InitMission : StateBase
  {

    private Action currentAction;

    /// <summary>
    /// A single static counter shared by both bellows steps; each step resets it to 0 when it
    /// returns moveBellowsInsideLimits.
    /// </summary>
    static int callCount = 0; // used to check if a methos has been called multiple times

    private enum Action
    {
      checkBellowsMovement = 1,
      moveBellowsInsideLimits,
      sendSBE41_DS,
      sendOptodeGetAll,
      initFLBB,
      lastAction,
      size = lastAction //this is for easy indexing of an array
    }

    public InitMission(string name)
    {
      stateName.Clear();
      stateName.Append(name);

      // 50000 ms is 50 seconds for the whole sequence, bellows wait included.
      ECTimeout = 50000; //this is in MS
      
    }

    public override int doStateEntryActions()
    {
      StateBase.basicStateEntry();

      currentAction =  Action.checkBellowsMovement;
      
      return successState;
    }

    public override int doStateActions()
    {
      switch (currentAction)
      {
        case Action.checkBellowsMovement:
          ActionReturn = checkBellowsMovement();
          break;

        case Action.moveBellowsInsideLimits:
          ActionReturn = moveBellowsInsideLimits();
          break;

        case Action.sendSBE41_DS:
          ActionReturn = sendSBE41_DS();
          break;

        case Action.sendOptodeGetAll:
          ActionReturn = sendOptodeGetAll();
          break;
        case Action.initFLBB:
          ActionReturn = initFLBB();
          break;

        // No work here; ActionReturn still holds lastAction from initFLBB, so checkReturn keeps
        // the state on lastAction until checkEvents moves on.
        case Action.lastAction:
          break;
      }

      currentAction = (Action)checkReturn(ActionReturn, (int)currentAction);

      return successState;
    }

    public override Program.CPFStates checkEvents()
    {
      if (currentAction == Action.lastAction) return Program.CPFStates.initProfile;

      else return Program.CPFStates.initMission;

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

      return Program.CPFStates.initProfile;
    }

    public override int handleErrors(int returnVal, int currentAction)
    {
      return returnVal;
    }

    #region private helper methods

    static private int checkBellowsMovement() //check to see if the bellows are moving after having been told to stop
    {
      EngrLogger.quickWTC("Checking bellows movement.");

      // From callCount 0, passes one to four raise it to 4 and return 0, so checkReturn repeats
      // this step; the fifth pass sees 4 > 3, resets the counter and advances, five passes in all.
      if (callCount > 3)
      {
        callCount = 0;
        return (int)Action.moveBellowsInsideLimits;
      }
      else
      {
        callCount++;
        return 0;
      }
    }


    static private int moveBellowsInsideLimits()
    {
      // On the path from checkBellowsMovement the counter was just reset to 0, so this branch is
      // skipped. If it is taken, the step resets the counter and returns itself, and the next pass
      // stops the motor.
      if (callCount > 3)
      {
        callCount = 0;
        return (int)Action.moveBellowsInsideLimits;
      }

      // Stopping the motor here is what ends the bellows part before the instrument commands
      // start.
      Elmo.stopMotor();

      EngrLogger.quickWTC("Bellows inside limits");

      return (int)Action.sendSBE41_DS;
    }

    static private int sendSBE41_DS()
    {
      EngrLogger.quickWTC("Sending SBE41 ds command.");
      SBE41.sendDS();
      return (int)Action.sendOptodeGetAll;
    }

    static private int sendOptodeGetAll()
    {
      EngrLogger.quickWTC("Sending Optode GetALL command.");
      Optode.getAll();
      return (int)Action.initFLBB;
    }

    static private int initFLBB()
    {
      EngrLogger.quickWTC("Initializing FLBB.");
      FLBB.init();
      return (int)Action.lastAction;
    }
    #endregion




  }
}
