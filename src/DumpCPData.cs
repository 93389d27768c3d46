using System;
using System.Threading;

namespace abstractState
{
  public class DumpCPData : StateBase      
  {
    static private int dumpCPDataAttempts = 0;

    private Action currentAction;

    private enum Action
    {
      sendCRLF = 1,
      sendDD,
      restartCommandTimer,
      lastAction,
      size = lastAction //this is for easy indexing of an array
    }


    public DumpCPData(string name)
    {
      
      stateName.Clear();
      stateName.Append(name);

      ECTimeout = 900000; //this is in ms
    }

    public override int doStateEntryActions()
    {
      StateBase.basicStateEntry();

      currentAction = Action.sendCRLF;
      // Runs after basicStateEntry, which would set this back to true.
      SV.CheckStuckPressure = false; // Don't check that the instrument is frozen during a dump
      return successState;
    }

    public override int doStateActions()
    {
      switch (currentAction)
      {
        case Action.sendCRLF:
          ActionReturn = sendCRLFWait();
          break;

        case Action.sendDD:
          ActionReturn = sendDDWait();
          break;

        case Action.restartCommandTimer:
          ActionReturn = restartCommandTimer();      
          break;

        case Action.lastAction:
              
          break;
      }

      currentAction = (Action)checkReturn(ActionReturn, (int)currentAction);
      return successState;
    }

    public override Program.CPFStates checkEvents()
    {
      /*CPF state transitions */
      if (currentAction == Action.lastAction)
      {
        return Program.CPFStates.surfaceOps;
      }
      else
      {
        return Program.CPFStates.dumpCPData;
      }
    }

    public override int doExitActions(bool timedOut)
    {
      if (timedOut)
      {
        StateBase.basicStateExit(true);
        dumpCPDataAttempts = 0; // clear this counter even in timeout case because if timeout in dump happened, something is wrong and likely not related to Firmware transfer.
      }
      else
      {
        StateBase.basicStateExit(false);
        dumpCPDataAttempts = 0;
      }
      // Cleared on every exit path, so the two resets above are redundant.
      dumpCPDataAttempts = 0;
      return successState;
    }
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
    static private int sendCRLFWait()
    {
      SBE41.sendCRLF();
      if (SBE41.waitForResponse(SBE41.commands.crlf))
      {
        sbTemp.Clear();
        sbTemp.Append("Got CR/LF response, sending dd");
        EngrLogger.writeToColumns(sbTemp);

        return (int)Action.sendDD;
      }
      else
      {
        sbTemp.Clear();
        sbTemp.Append("Didn't get CR/LF response, exiting dumpCPData");
        EngrLogger.writeToColumns(sbTemp);

        // Returning restartCommandTimer jumps past sendDD to the timer restart.
        return (int)Action.restartCommandTimer;
      }
    }

    static private int sendDDWait()
    {
      SBE41.dd();
      if (SBE41.waitForResponse(SBE41.commands.dd))
      {
        sbTemp.Clear();
        sbTemp.Append("God dd response; Upload sucessful.");
        EngrLogger.writeToColumns(sbTemp);

        // Both outcomes go on to restartCommandTimer, so a failed dd still ends the dump normally.
        return (int)Action.restartCommandTimer;
      }
      else
      {
        sbTemp.Clear();
        sbTemp.Append("Didn't get dd response, restarting command timer");
        EngrLogger.writeToColumns(sbTemp);

        return (int)Action.restartCommandTimer;
      }
    }

    static private int restartCommandTimer()
    {
      SBE41.sendCRLF();
      Thread.Sleep(1000);
      SBE41.stopSBE41Timer = false;
      // 500 ms before the first resend, then every SBE41SamplePeriod ms.
      SBE41.restartTimer(500, configFile.SBE41SamplePeriod);//resend the command at period, but with a wait here first
      return (int)Action.lastAction;
    }

    #endregion


  }
}
