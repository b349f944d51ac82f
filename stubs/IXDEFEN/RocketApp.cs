// Stand-in for the maker's IXDEFEN.RocketApp library: the application bootstrapper on Caliburn's
// SimpleContainer, its registration attributes and the command-line reader.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using IXDEFEN.Core;

namespace IXDEFEN.RocketApp
{
	/// <summary>
	/// The container makes one instance of the marked class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class SingletonAttribute : Attribute
	{
	}

	/// <summary>
	/// The container makes a new instance of the marked class for each request.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class PerRequestAttribute : Attribute
	{
		public PerRequestAttribute(string key = null)
		{
			Key = key;
		}

		public string Key { get; }
	}

	public enum SingletonAppScope
	{
		User
	}

	/// <summary>
	/// Reads arguments of the form -Name value; names are matched with case ignored.
	/// </summary>
	public class CommandLineArgs
	{
		private readonly string[] _args;

		public CommandLineArgs(string[] args)
		{
			_args = args;
		}

		public string Parameter(string name, string defaultValue)
		{
			for (var i = 0; i < _args.Length - 1; i++)
			{
				if (string.Equals(_args[i], "-" + name, StringComparison.OrdinalIgnoreCase))
					return _args[i + 1];
			}
			return defaultValue;
		}
	}

	public static class SimpleContainerExtensions
	{
		public static SimpleContainer AddSingleton<TService, TImplementation>(this SimpleContainer container)
			where TImplementation : TService
		{
			container.RegisterSingleton(typeof(TService), null, typeof(TImplementation));
			return container;
		}

		/// <summary>
		/// The factory runs on the first request; later requests get the same instance.
		/// </summary>
		public static SimpleContainer AddSingleton<TService>(this SimpleContainer container, Func<TService> factory)
		{
			var instance = new Lazy<TService>(factory);
			container.RegisterHandler(typeof(TService), null, c => instance.Value);
			return container;
		}
	}

	/// <summary>
	/// The services resolved after the container is built, in the order they were added; those that
	/// are IStartable are started, and all are disposed when the application exits.
	/// </summary>
	public class RetainedServices
	{
		internal readonly List<Func<SimpleContainer, object>> Services = new List<Func<SimpleContainer, object>>();

		public RetainedServices Add<TService>()
		{
			Services.Add(container => container.GetInstance(typeof(TService), null));
			return this;
		}

		public RetainedServices Add(object service)
		{
			Services.Add(container => service);
			return this;
		}
	}

	public class Bootstrapper
	{
		private readonly Application _application;
		private readonly StartupEventArgs _startupEventArgs;
		private readonly List<Assembly> _mvvmAssemblies = new List<Assembly>();
		private readonly RetainedServices _retainedServices = new RetainedServices();
		private ApplicationSettingsBase _settings;
		private SingletonAppScope? _singletonAppScope;
		private bool _cultureOverride;
		private Action<SimpleContainer> _configureContainer = container => { };
		private Mutex _singletonMutex;

		public Bootstrapper(Application application, StartupEventArgs startupEventArgs)
		{
			_application = application;
			_startupEventArgs = startupEventArgs;
			_mvvmAssemblies.Add(application.GetType().Assembly);
		}

		public Bootstrapper ConfigureCorruptUserSettingsRepair(ApplicationSettingsBase settings)
		{
			_settings = settings;
			return this;
		}

		public Bootstrapper ConfigureSingletonApp(SingletonAppScope scope)
		{
			_singletonAppScope = scope;
			return this;
		}

		public Bootstrapper ConfigureCultureOverrideFromCommandLine()
		{
			_cultureOverride = true;
			return this;
		}

		public Bootstrapper ConfigureMvvmAssemblies(Action<List<Assembly>> configure)
		{
			configure(_mvvmAssemblies);
			return this;
		}

		public Bootstrapper ConfigureContainer(Action<SimpleContainer> configure)
		{
			_configureContainer = configure;
			return this;
		}

		public Bootstrapper ConfigureAndRetainServices(Action<RetainedServices> configure)
		{
			configure(_retainedServices);
			return this;
		}

		public async Task StartWithRootViewAsync<TRootViewModel>()
		{
			if (_singletonAppScope == SingletonAppScope.User)
			{
				_singletonMutex = new Mutex(true, $@"Local\{_application.GetType().Assembly.GetName().Name}-{Environment.UserName}", out var createdNew);
				if (!createdNew)
				{
					_application.Shutdown();
					return;
				}
				_application.Exit += (sender, e) => _singletonMutex.ReleaseMutex();
			}

			RepairUserSettings();

			var culture = new CommandLineArgs(_startupEventArgs.Args).Parameter("Culture", null);
			if (_cultureOverride && culture != null)
			{
				CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
			}

			var container = new SimpleContainer();
			container.Instance(container);
			container.Singleton<IEventAggregator, EventAggregator>();
			container.Singleton<IWindowManager, WindowManager>();
			foreach (var type in _mvvmAssemblies.SelectMany(a => a.GetTypes()))
			{
				if (type.GetCustomAttribute<SingletonAttribute>() != null)
					container.RegisterSingleton(type, null, type);
				else if (type.GetCustomAttribute<PerRequestAttribute>() is PerRequestAttribute perRequest)
					container.RegisterPerRequest(type, perRequest.Key, type);
			}
			_configureContainer(container);

			IoC.GetInstance = container.GetInstance;
			IoC.GetAllInstances = type => container.GetAllInstances(type, null);
			IoC.BuildUp = container.BuildUp;
			PlatformProvider.Current = new XamlPlatformProvider();
			ViewLocator.AssemblySource.AddRange(_mvvmAssemblies);

			var services = _retainedServices.Services.Select(resolve => resolve(container)).ToList();
			services.OfType<IStartable>().ToList().ForEach(service => service.Start());
			_application.Exit += (sender, e) =>
			{
				services.AsEnumerable().Reverse().OfType<IDisposable>().ToList().ForEach(service => service.Dispose());
			};

			await container.GetInstance<IWindowManager>().ShowWindowAsync(container.GetInstance<TRootViewModel>());
		}

		/// <summary>
		/// A user.config that cannot be read is deleted, and the settings are read again.
		/// </summary>
		private void RepairUserSettings()
		{
			if (_settings == null)
				return;
			try
			{
				ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
			}
			catch (ConfigurationErrorsException exception)
			{
				var fileName = exception.Filename ?? (exception.InnerException as ConfigurationErrorsException)?.Filename;
				if (fileName != null && File.Exists(fileName))
					File.Delete(fileName);
				_settings.Reload();
			}
		}
	}
}
