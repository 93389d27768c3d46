using System;

namespace abstractState
{
    /// <summary>
    /// Entered from other states to set the bellows to its fast position; it always hands over to
    /// ABRetractSlow, either on completion or on watchdog timeout.
    /// </summary>
    public class ABRetractFast : StateBase
     {
        enum Action
        {
            setBellows = 1,
            lastAction,
            size = lastAction
        }

        Action currentAction;

        public ABRetractFast(string name)
        {
            stateName.Clear();
            stateName.Append(name);
            // The watchdog allows 15 s in this state before doTimeoutAction moves on.
            this.ECTimeout = 15000;
        }

        ///<summary>
        /// Execute every state entry
        ///</summary>
        public override int doStateEntryActions()
        {
            StateBase.basicStateEntry();
            // Each entry restarts the action sequence so a re-entry repeats the bellows step.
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
                    ActionReturn = setBellowsABFast();
                    break;
                case Action.lastAction:
                    break;
            }
            // checkReturn maps the action's return value to the next action; lastAction is what
            // checkEvents waits for.
            currentAction = (Action)checkReturn(ActionReturn, (int)currentAction);
            return successState;
        }

        ///<summary>
        /// Check events that would cause Program.CurrentState to change
        ///</summary>
        public override Program.CPFStates checkEvents()
        {
            // The move to ABRetractSlow happens only once the bellows step has reported
            // lastAction.
            if (currentAction == Action.lastAction)
            {
                return Program.CPFStates.ABRetractSlow;
            }
            else
            {
                return Program.CPFStates.ABRetractFast;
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
            return Program.CPFStates.ABRetractSlow;
        }

        ///<summary>
        /// Handle error return values
        ///</summary>
        public override int handleErrors(int returnVal, int currentAction)
        {
            throw new NotImplementedException();
        }

        static int setBellowsABFast()
        {
            EngrLogger.quickWTC("Pretned bellows has been set to fast position");

            // Returning lastAction ends the sequence after a single pass.
            return (int)Action.lastAction;
        }

    }
}
