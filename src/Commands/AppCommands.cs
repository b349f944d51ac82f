/*
 * Holds the application-wide WPF commands that menus and buttons bind to. Each command's body gets
 * what it needs from the Caliburn.Micro IoC container when it runs, not when the class loads. Most
 * commands first send a named telemetry event. They then start an external process, show a modal
 * window for a view model, or call a service. Select-all and exit send no telemetry: select-all
 * publishes a message on the event aggregator, and exit shuts the WPF application down.
 */
using Caliburn.Micro;
using MainApp.Messages;
using MainApp.Services;
using MainApp.ViewModels;
using IXDEFEN.RocketUI.Commands;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;

namespace MainApp.Commands
{
	internal static class AppCommands
	{
		public static ICommand CheckForUpdates = new DelegateCommand(() =>
		{
			var telemetry = IoC.Get<ITelemetryTransmitter>();
			telemetry.SendEventAsync("Check for updates");

			System.Diagnostics.Process.Start("IXDEFEN Product Updates.exe");
		});

		public static ICommand GetHelpOnline = new DelegateCommand(() =>
		{
			var telemetry = IoC.Get<ITelemetryTransmitter>();
			telemetry.SendEventAsync("Get help online");

			System.Diagnostics.Process.Start("https://start.vendor.example/innergize");
		});

		public static ICommand SaveLogsAs = new DelegateCommand(() =>
		{
			var telemetry = IoC.Get<ITelemetryTransmitter>();
			telemetry.SendEventAsync("Save logs");

			var exporter = IoC.Get<TraceToLogFileService>();

			// The filter text comes from resources, and the suggested name is supplied by the
			// exporter.
			var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
			saveFileDialog.Filter = Properties.Resources.SaveLogsFileDialogFilter;
			saveFileDialog.FileName = exporter.GetDefaultExportFileName();
			// ShowDialog returns a nullable bool, so only a confirmed save gives true; cancelling
			// or closing the dialog writes nothing.
			if (saveFileDialog.ShowDialog() == true)
			{
				exporter.ExportLogs(saveFileDialog.FileName);
			}
		});

		public static ICommand ShowMissingDevicePopup = new DelegateCommand(() =>
		{
			var telemetry = IoC.Get<ITelemetryTransmitter>();
			telemetry.SendEventAsync("Show missing devices popup");
			var viewModel = IoC.Get<MissingDeviceWindowViewModel>();
			IoC.Get<Caliburn.Micro.IWindowManager>().ShowDialogAsync(viewModel);
		});

		public static ICommand ShowAbout = new DelegateCommand(() =>
		{
			var telemetry = IoC.Get<ITelemetryTransmitter>();
			telemetry.SendEventAsync("Show about window");
			IoC.Get<Caliburn.Micro.IWindowManager>().ShowDialogAsync(IoC.Get<AboutWindowViewModel>());
		});

		public static ICommand ShowOptions = new DelegateCommand(() =>
		{
			var telemetry = IoC.Get<ITelemetryTransmitter>();
			telemetry.SendEventAsync("Show options");
			IoC.Get<Caliburn.Micro.IWindowManager>().ShowDialogAsync(IoC.Get<OptionsWindowViewModel>());
		});

		public static ICommand LearnAboutSupportedDevices = new DelegateCommand(() =>
		{
			var telemetry = IoC.Get<ITelemetryTransmitter>();
			telemetry.SendEventAsync("Learn about supported devices");

			System.Diagnostics.Process.Start("https://go.vendor.example/innergize/supported-devices");
		});

		public static ICommand ShowGetHelpWindow = new DelegateCommand(() =>
		{
			var telemetry = IoC.Get<ITelemetryTransmitter>();
			telemetry.SendEventAsync("Show get help");
			var viewModel = IoC.Get<GetHelpViewModel>();
			IoC.Get<Caliburn.Micro.IWindowManager>().ShowDialogAsync(viewModel);
		});

		public static readonly ICommand SelectAll = new DelegateCommand(() =>
		{
			// The message goes out on the calling thread to whichever subscribers handle
			// SelectAllMessage.
			IoC.Get<Caliburn.Micro.IEventAggregator>().PublishOnCurrentThreadAsync(new SelectAllMessage());
		});

		public static readonly ICommand ExitApp = new DelegateCommand(() =>
		{
			Application.Current.Shutdown();
		});

		public static ICommand RefreshStorage = new DelegateCommand(() =>
		{
			var telemetry = IoC.Get<ITelemetryTransmitter>();
			telemetry.SendEventAsync("Refresh storage");
			// The command keeps no state of its own; the rescan is left entirely to the device
			// model service.
			IoC.Get<DeviceModelService>().RefreshStorage();
		});
	}
}
