using System;

namespace abstractState
{
    /// <summary>
    /// Extends the bellows fast to lift off the bottom, then hands over to ascend.
    /// </summary>
    public class DeAnchor : Profile
     {

        enum Action
        {
            startExtendBellows = 1,
            wait,
            lastAction,
            size = lastAction
        }

        Action currentAction;

        public DeAnchor(string name)
        {
            stateName.Clear();
            stateName.Append(name);
            this.ECTimeout = 300000;
        }

        ///<summary>
        /// Execute every state entry
        ///</summary>
        public override int doStateEntryActions()
        {
            StateBase.basicStateEntry();
            currentAction = Action.startExtendBellows;

            return successState;
        }

        ///<summary>
        /// Execute these actions every state activity
        ///</summary>
        public override int doStateActions()
        {
            switch (currentAction)
            {
                case Action.startExtendBellows:
                    ActionReturn = startExtendBellows();
                    break;
                case Action.wait:
                    ActionReturn = wait();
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
            // checkDeAnchor always returns true, so the state leaves for ascend after one pass.
            if (checkDeAnchor())
                return Program.CPFStates.ascend;
            else
                return Program.CPFStates.deAnchor;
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
            return Program.CPFStates.ascend;
        }

        ///<summary>
        /// Handle error return values
        ///</summary>
        public override int handleErrors(int returnVal, int currentAction)
        {
            throw new NotImplementedException();
        }

        ///<summary>
        /// Start extending the bellows at 10000 cps
        ///</summary>
        static int startExtendBellows()
        {
            Elmo.extendBellows(configFile.deanchorJV);
            return (int)Action.wait;
        }

        static int wait()
        {
            return (int)Action.wait;
        }

        static bool checkDeAnchor()
        {
                return true;
        }


    }
}
