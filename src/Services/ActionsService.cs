/*
 * Watches the action queue so that command availability is re-evaluated when each action starts
 * and again when it finishes, and publishes an ActionStartedMessage on the current thread once it
 * starts. Requery is sent to the UI thread because the action callbacks may run elsewhere.
 */
using System.Windows.Input;
using Actions;
using Caliburn.Micro;
using MainApp.Messages;
using IXDEFEN.RocketApp;

namespace MainApp.Services
{
    [Singleton]
    internal class ActionsService : PropertyChangedBase
    {
        public ActionsService(IEventAggregator eventAggregator, IActionsQueue actionsQueue)
        {
            actionsQueue.ActionQueued += (sender, e) =>
            {
                e.Future.WhenStarted(action =>
                {
                    OnUIThread(() => CommandManager.InvalidateRequerySuggested());

                    action.Promise.WhenFinished(() =>
                    {
                        OnUIThread(() => CommandManager.InvalidateRequerySuggested());
                    });

                    eventAggregator.PublishOnCurrentThreadAsync(new ActionStartedMessage(actionsQueue, action));
                });
            };
        }
    }
}
