// Stand-in for the maker's IXDEFEN.RocketUI and IXDEFEN.Dialogs libraries: the members this program
// calls, on plain WPF.
using System;
using System.Windows;
using System.Windows.Input;

namespace IXDEFEN.RocketUI
{
	public enum StatusType
	{
		HealthGood,
		Warning,
		Error
	}
}

namespace IXDEFEN.RocketUI.Commands
{
	public class DelegateCommand : ICommand
	{
		private readonly Action _execute;

		public DelegateCommand(Action execute)
		{
			_execute = execute;
		}

		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object parameter) => true;

		public void Execute(object parameter) => _execute();
	}
}

namespace IXDEFEN.RocketUI.Windows
{
	public class CustomWindow : Window
	{
	}
}

namespace IXDEFEN.Dialogs
{
	using IXDEFEN.RocketUI;

	public static class TaskDialog
	{
		/// <summary>
		/// True when the user accepts with the OK button, which stands for buttonText.
		/// </summary>
		public static bool Confirm(string message, string secondaryText, string buttonText, StatusType status)
		{
			var image = status == StatusType.Error ? MessageBoxImage.Error
				: status == StatusType.Warning ? MessageBoxImage.Warning
				: MessageBoxImage.Information;
			return MessageBox.Show($"{message}\n\n{secondaryText}", buttonText, MessageBoxButton.OKCancel, image) == MessageBoxResult.OK;
		}
	}

	public class DialogButton
	{
		public DialogButton(string text)
		{
			Text = text;
		}

		public string Text { get; }
	}

	public static class DialogButtons
	{
		public static DialogButton Retry() => new DialogButton("Retry");

		public static DialogButton Close() => new DialogButton("Close");
	}
}
