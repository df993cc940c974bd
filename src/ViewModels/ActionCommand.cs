using System;

namespace Renmenia.ViewModels
{
    // DelegateCommand built from its action and its can-execute check in one call
    public class ActionCommand : DelegateCommand
    {
        public ActionCommand(Action action, Func<bool> canExecute)
        {
            CommandAction = action;
            CanExecuteFunc = canExecute;
        }
    }
}
