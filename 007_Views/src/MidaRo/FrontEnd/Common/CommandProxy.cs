/*
 * Forwards ICommand calls to whatever command is stored in its Command dependency property; being
 * a Freezable lets it be declared as a XAML resource and bound there.
 */
using System;
using System.Windows;
using System.Windows.Input;


namespace MidaRo.FrontEnd.Common
{
    public class CommandProxy : Freezable, ICommand
    {
        static public readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandProxy), new UIPropertyMetadata());

        /// <summary>
        /// Freezable uses this factory when it creates copies of the object.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new CommandProxy();
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public void Execute(object parameter)
        {
            Command.Execute(parameter);
        }

        public bool CanExecute(object parameter)
        {
            // With no command bound it reports not executable, so bound controls stay disabled.
            return Command == null ? false : Command.CanExecute(parameter);
        }

        /// <summary>
        /// Relays WPF's global requery signal rather than the inner command's event, so enablement
        /// is rechecked whenever CommandManager suggests it.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }
    }
}
