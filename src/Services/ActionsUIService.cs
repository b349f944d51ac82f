/*
 * Shows an action through the action UI when that action faults. Start has to be called to attach
 * the queue handler, so actions queued earlier are not watched. For each queued action a fault
 * handler is registered once it starts; the exception itself is not passed to the UI.
 */
using Actions;
using IXDEFEN.Core;
using IXDEFEN.RocketApp;

namespace MainApp.Services
{
    [Singleton]
    internal class ActionsUIService : IStartable
    {
        private readonly IActionsQueue _actionsQueue;
        private IActionUI _actionUI;

        public ActionsUIService(IActionsQueue actionsQueue, IActionUI actionUI)
        {
            _actionsQueue = actionsQueue;
            _actionUI = actionUI;
        }

        public void Start()
        {
            _actionsQueue.ActionQueued += ActionsQueue_ActionQueued;
        }

        private void ActionsQueue_ActionQueued(object sender, QueuedActionEventArgs e)
        {
            e.Future.WhenStarted(action =>
            {
                action.Promise.WhenFaulted(exception =>
                {
                    _actionUI.Show(action);
                });
            });
        }
    }
}
