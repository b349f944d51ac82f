/*
 * Starts the WPF application: it turns on trace auto-flush and logs unhandled exceptions, then
 * chains a Bootstrapper setup (settings repair, User-scoped singleton app, culture override from
 * the command line, extra MVVM assemblies, container registrations and retained services) and ends
 * by starting with MainWindowViewModel as the root view. The device profiles path comes from the
 * command line, with a file beside the executing assembly as the fallback. OnExit writes a last
 * trace line and flushes before the base handler runs.
 */
using MainApp.Library;
using MainApp.Services;
using MainApp.ViewModels;
using IXDEFEN.Jobs.Client;
using IXDEFEN.Jobs.Client.Transports;
using IXDEFEN.RocketApp;
using IXDEFEN.RocketUI;
using IXDEFEN.Storage;
using IXDEFEN.Wizards.ViewModels;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace MainApp
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		protected async override void OnStartup(StartupEventArgs e)
		{
			/***** Trace setup *****************************************/

			Trace.AutoFlush = true;
			// Hooked before base.OnStartup, so exceptions raised during the rest of startup still
			// reach the trace output.
			AppDomain.CurrentDomain.UnhandledException += (sender, exceptionArgs) => Trace.WriteLine(exceptionArgs.ExceptionObject);
			base.OnStartup(e);

			// Created ahead of the container so that the same instance is both returned by its
			// singleton factory and added to the retained services.
			var traceToLogService = new TraceToLogFileService("ixdefen.innergize");

			/***** MVVM service setup **********************************/

			await new Bootstrapper(this, e)
				.ConfigureCorruptUserSettingsRepair(global::MainApp.Properties.Settings.Default)
				.ConfigureSingletonApp(SingletonAppScope.User)
				.ConfigureCultureOverrideFromCommandLine()
				.ConfigureMvvmAssemblies(assemblies =>
				{
					assemblies.Add(typeof(WizardWindowViewModel).Assembly);
					assemblies.Add(typeof(ActionsUI.StackedActionUI).Assembly);
				})
				.ConfigureContainer(container =>
				{
					// The factory lambdas capture locals: JobsClient runs a worker executable from
					// AppContext.BaseDirectory, and ProfilesDocument takes its path from the
					// startup arguments in e.Args.
					container
						.AddSingleton<Actions.IActionUI, ActionsUI.StackedActionUI>()
						.AddSingleton<Actions.IActionsQueue, Actions.ActionsQueue>()
						.AddSingleton<IStorageProvider, StorageProvider>()
						.AddSingleton<TraceToLogFileService>(() => traceToLogService)
						.AddSingleton<JobsClient>(() =>
							new JobsClient(
								new DedicatedProcessTransport(Path.Combine(AppContext.BaseDirectory, "Innergize.Worker.exe"))))
						.AddSingleton<ITelemetryTransmitter, TelemetryTransmitterLive>()
						.AddSingleton<ProfilesDocument>(() => new ProfilesDocument(GetDeviceProfilesFilePath(e.Args)));
				})
				.ConfigureAndRetainServices(retained =>
				{
					// Every entry except traceToLogService is added by type; that one is added as
					// the existing instance.
					retained
						.Add<IStorageProvider>()
						.Add<DeviceModelService>()
						.Add<ActionsService>()
						.Add<ActionsUIService>()
						.Add(traceToLogService)
						.Add<JobsClient>();
				})
				.StartWithRootViewAsync<MainWindowViewModel>();
		}

		private string GetDeviceProfilesFilePath(string[] args)
		{
			// The fallback uses the executing assembly's Location directory, which is not always
			// the same as the AppContext.BaseDirectory used for the worker.
			var filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DeviceProfiles_20261006.zip");
			var commandLineArgs = new CommandLineArgs(args);
			// Returns the "DeviceProfiles" parameter when one is given, otherwise the fallback
			// path.
			return commandLineArgs.Parameter("DeviceProfiles", filePath);
		}

		protected override void OnExit(ExitEventArgs e)
		{
			Trace.WriteLine("Application exiting.");
			// Flushing before base.OnExit makes sure the exit line reaches the listeners.
			Trace.Flush();
			base.OnExit(e);
		}
	}
}
