/*
 * Puts the SBE41 into its continuous profiling mode, one step per pass of the state loop. The
 * steps stop the SBE41 command timer, poll until it has stopped, send CR/LF and wait for the
 * reply, then send startprofile and wait again; success ends at lastAction with DumpCPData set.
 * Reaching the poll limit or missing a reply diverts to restartCommandTimer, which restarts the
 * SBE41 timer, clears DumpCPData and also ends at lastAction. Once lastAction is reached,
 * checkEvents leaves for deAnchor after anchor and for ascend otherwise, and the 120000 ms
 * watchdog falls back to the same choice.
 */
using System;
using System.Threading;

namespace abstractState
{
    public class StartCPMode : Profile
     {
        /// <summary>
        /// Counts failed polls in checkSBE41Timer across passes; it is static and is reset to 0
        /// when the limit is reached.
        /// </summary>
        static int numTrys = 0;

        enum Action
        {
            /// <summary>
            /// Values start at 1 and follow the order of the steps; lastAction ends the sequence,
            /// and size equals it.
            /// </summary>
            stopSBE41Timer = 1,
            checkSBE41Timer,
            sendCRLF,
            sendStartProfile,
            restartCommandTimer,
            lastAction,
            size = lastAction
        }

        /// <summary>
        /// Set to stopSBE41Timer on entry; checkEvents tests it for lastAction.
        /// </summary>
        Action currentAction;

        public StartCPMode(string name)
        {
            stateName.Clear();
            stateName.Append(name);
            this.ECTimeout = 120000;
        }

        ///<summary>
        /// Execute every state entry
        ///</summary>
        public override int doStateEntryActions()
        {
            StateBase.basicStateEntry();
            currentAction = Action.stopSBE41Timer;
            // This is Profile's shared enteredFrom, read by checkEvents and doTimeoutAction; Park
            // also writes it, so it is set again here on every entry.
            enteredFrom = Program.PastState;
            return successState;
        }

        ///<summary>
        /// Execute these actions every state activity
        ///</summary>
        public override int doStateActions()
        {
            // lastAction has no step, so ActionReturn keeps its last value when it goes to
            // checkReturn.
            switch (currentAction)
            {
                case Action.stopSBE41Timer:
                    ActionReturn = stopSBE41Timer();
                    break;
                case Action.checkSBE41Timer:
                    ActionReturn = checkSBE41Timer();
                    break;
                case Action.sendCRLF:
                    ActionReturn = sendCRLFWait();
                    break;
                case Action.sendStartProfile:
                    ActionReturn = sendStartProfileWait();
                    break;
                case Action.restartCommandTimer:
                    ActionReturn = restartCommandTimer();
                    break;
                case Action.lastAction:
                    break;
            }

            // ActionReturn from the step just run goes through StateBase's checkReturn to pick the
            // next action.
            currentAction = (Action)checkReturn(ActionReturn, (int)currentAction);
            return successState;
        }

        ///<summary>
        /// Check events that would cause Program.CurrentState to change
        ///</summary>
        public override Program.CPFStates checkEvents()
        {
            // After anchor the next state is deAnchor, otherwise ascend.
            if (currentAction == Action.lastAction && enteredFrom == Program.CPFStates.anchor)
                return Program.CPFStates.deAnchor;
            else if (currentAction == Action.lastAction)
                return Program.CPFStates.ascend;
            else
                return Program.CPFStates.startCPMode;            
        }

        ///<summary>
        /// Shut down any active controllers, stop all processes
        ///</summary>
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

        ///<summary>
        /// Action to perform when state has timed out, this
        /// allows recovery from hung states.
        ///</summary>
        public override Program.CPFStates doTimeoutAction()
        {
            // DumpCPData is cleared, as on every failure path, before the next state is chosen the
            // same way checkEvents chooses it.
            DumpCPData = false;
            if (enteredFrom == Program.CPFStates.anchor)
                return Program.CPFStates.deAnchor;
            else
                return Program.CPFStates.ascend;
        }

        ///<summary>
        /// Handle error return values
        ///</summary>
        public override int handleErrors(int returnVal, int currentAction)
        {
            throw new NotImplementedException();
        }

        static int stopSBE41Timer()
        {
            sbTemp.Clear();
            sbTemp.Append("Stopping SBE41 Timer");
            EngrLogger.writeToColumns(sbTemp);
            SBE41.stopTimer();
            return (int)Action.checkSBE41Timer;
        }

        /// <summary>
        /// Check if SBE41 command timer has stopped, up to 10 tries
        /// </summary>
        static int checkSBE41Timer()
        {
            // Example: starting from 0, ten passes that find the timer still running take numTrys
            // to 10; the eleventh pass logs, resets it to 0 and moves to restartCommandTimer.
            if (numTrys < 10)
            {
                if (SBE41.SBE41TimerStopped())
                {
                    sbTemp.Clear();
                    sbTemp.Append("SBE41 Timer Stopped, Sending SBE41 CR/LF");
                    EngrLogger.writeToColumns(sbTemp);
                    return (int)Action.sendCRLF;
                }
                else
                {
                    numTrys++;
                    return (int)Action.checkSBE41Timer;
                }
            }
            else
            {
                sbTemp.Clear();
                sbTemp.Append("Exceed number of SBE41 Timer Stopped trys, exiting startCPMode");
                EngrLogger.writeToColumns(sbTemp);
                numTrys = 0;
                return (int)Action.restartCommandTimer;
            }
        }

        /// <summary>
        /// Wait for SBE41 CR/LF response, if not, restart the command timer
        /// </summary>
        static int sendCRLFWait()
        {
            SBE41.sendCRLF();
            // Each entry sends one CR/LF; on failure the state does not resend it but restarts the
            // command timer, so CP mode is not started on this entry.
            if (SBE41.waitForResponse(SBE41.commands.crlf))
            {
                sbTemp.Clear();
                sbTemp.Append("Got CR/LF response, sending startprofile");
                EngrLogger.writeToColumns(sbTemp);
                return (int)Action.sendStartProfile;
            }
            else
            {
                sbTemp.Clear();
                sbTemp.Append("Didn't get CR/LF response, exiting startCPMode");
                EngrLogger.writeToColumns(sbTemp);
                return (int)Action.restartCommandTimer;
            }
        }

        /// <summary>
        /// Wait for SBE41 startprofile response, if not, restart the command timer
        /// </summary>
        static int sendStartProfileWait()
        {
            SBE41.startProfile();
            if (SBE41.waitForResponse(SBE41.commands.startProfile))
            {
                sbTemp.Clear();
                sbTemp.Append("Got startprofile response");
                EngrLogger.writeToColumns(sbTemp);
                // DumpCPData is set only after startprofile is confirmed; every failure path
                // clears it.
                DumpCPData = true;
                return (int)Action.lastAction;
            }
            else
            {
                sbTemp.Clear();
                sbTemp.Append("Didn't get startprofile response, exiting startCPMode");
                EngrLogger.writeToColumns(sbTemp);
                DumpCPData = false;
                return (int)Action.restartCommandTimer;
            }
        }

        /// <summary>
        /// restart SBE41 command interval timer
        /// </summary>
        static int restartCommandTimer()
        {
            sbTemp.Clear();
            sbTemp.Append("CP Mode didn't start, restarting SBE41 command timer");
            EngrLogger.writeToColumns(sbTemp);
            SBE41.sendCRLF();
            // This one-second sleep runs inside a pass, so it counts toward the 120000 ms
            // watchdog.
            System.Threading.Thread.Sleep(1000);
            SBE41.stopSBE41Timer = false;
            SBE41.restartTimer(500, configFile.SBE41SamplePeriod);
            DumpCPData = false;
            // Failure also ends at lastAction, so checkEvents leaves the state on this pass and CP
            // mode is not tried again.
            return (int)Action.lastAction;
        }

    }
}
