/*
 * Message holding an actions queue and a running action in get-only properties. It has no
 * behaviour of its own.
 */
using Actions;

namespace MainApp.Messages
{
    public class ActionStartedMessage
    {
        public ActionStartedMessage(IActionsQueue actionsQueue, IRunningAction runningAction)
        {
            ActionsQueue = actionsQueue;
            RunningAction = runningAction;
        }

        public IActionsQueue ActionsQueue { get; }
        public IRunningAction RunningAction { get; }
    }
}
