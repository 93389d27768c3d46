using System;

namespace abstractState
{
    /// <summary>
    /// Retracts the bellows slowly until pressure has held at or above 0.2 for three checks in a
    /// row, then starts the descent.
    /// </summary>
    public class ABRetractSlow : StateBase
     {
        /// <summary>
        /// Static, so the count persists between entries; every exit resets it so a new visit
        /// starts from zero.
        /// </summary>
        static int ABRetractThresholdCount = 0;

        enum Action
        {
            setBellows = 1,
            lastAction,
            size = lastAction
        }


        Action currentAction;

        public ABRetractSlow(string name)
        {
            stateName.Clear();
            stateName.Append(name);
            // 120 s watchdog; a timeout also leads to descend.
            this.ECTimeout = 120000;
        }

        ///<summary>
        /// Execute every state entry
        ///</summary>
        public override int doStateEntryActions()
        {
            StateBase.basicStateEntry();
            currentAction = Action.setBellows;
            return successState;
        }

        ///<summary>
        /// Execute these actions every state activity
        ///</summary>
        public override int doStateActions()
        {
            switch (currentAction)
            {
                case Action.setBellows:
                    ActionReturn = retractBellowsSlow();
                    break;
                case Action.lastAction:
                    break;
            }
            currentAction = (Action)checkReturn(ActionReturn, (int)currentAction);
            return successState;
        }

        ///<summary>
        /// Check events that would cause Program.CurrentState to change
        ///</summary>
        public override Program.CPFStates checkEvents()
        {
            // One low reading zeroes the count, so three consecutive readings are needed. With the
            // main loop's 750 ms sleep that is about 2.25 s of sustained pressure.
            if ((SV.Pressure >= configFile.ABPressureThreshold))
                ABRetractThresholdCount++;
            else
                ABRetractThresholdCount = 0;
            if (ABRetractThresholdCount >= 3)
            {
                return Program.CPFStates.descend;
            }
            else
            {
                return Program.CPFStates.ABRetractSlow;
            }
        }

        ///<summary>
        /// Shut down any active controllers, stop all processes
        ///</summary>
        public override int doExitActions(bool timedOut)
        {
            if (timedOut)
            {
                StateBase.basicStateExit(true);
                ABRetractThresholdCount = 0;
            }
            else
            {
                StateBase.basicStateExit(false);
                ABRetractThresholdCount = 0;
            }
            return successState;
        }

        ///<summary>
        /// Action to perform when state has timed out, this
        /// allows recovery from hung states.
        ///</summary>
        public override Program.CPFStates doTimeoutAction()
        {
            return Program.CPFStates.descend;
        }

        ///<summary>
        /// Handle error return values
        ///</summary>
        public override int handleErrors(int returnVal, int currentAction)
        {
            throw new NotImplementedException();
        }

        static int retractBellowsSlow()
        {
            // Checking the flag keeps the retract command from being reissued on every loop pass
            // while a move is already running.
            if (!Elmo.retracting)
            {
                Elmo.retractBellows(configFile.ABRetractJV);
            }
            // Always returns setBellows, so checkReturn keeps that action and the state leaves
            // only through checkEvents or the watchdog.
            return (int)Action.setBellows;
        }
    }
}
