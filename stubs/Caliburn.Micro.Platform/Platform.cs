// Stand-in for Caliburn.Micro's WPF part (no registry here serves it; only Caliburn.Micro.Core is):
// the window manager, the view locator, the x:Name convention binder, View.Model and the dispatcher
// platform provider, each with only what this program uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;

namespace Caliburn.Micro
{
	public interface IWindowManager
	{
		Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);

		Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
	}

	public class WindowManager : IWindowManager
	{
		public async Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
		{
			var window = await CreateWindowAsync(rootModel);
			if (window.Owner == null && Application.Current.MainWindow != window && Application.Current.MainWindow?.IsVisible == true)
				window.Owner = Application.Current.MainWindow;
			return window.ShowDialog();
		}

		public async Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
		{
			var window = await CreateWindowAsync(rootModel);
			if (Application.Current.MainWindow == null || !Application.Current.MainWindow.IsVisible)
				Application.Current.MainWindow = window;
			window.Show();
		}

		/// <summary>
		/// A Window view is used as it is, any other view is put in a new window. The model is
		/// activated now and deactivated when its window closes.
		/// </summary>
		private async Task<Window> CreateWindowAsync(object rootModel)
		{
			var view = ViewLocator.LocateForModel(rootModel);
			var window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
			ViewModelBinder.Bind(rootModel, view);
			if (rootModel is IActivate activate)
				await activate.ActivateAsync();
			if (rootModel is IDeactivate deactivate)
				window.Closed += async (sender, e) => await deactivate.DeactivateAsync(true);
			return window;
		}
	}

	public static class ViewLocator
	{
		public static readonly List<Assembly> AssemblySource = new List<Assembly>();

		/// <summary>
		/// X.ViewModels.NameViewModel gives X.Views.NameView, looked up in the MVVM assemblies.
		/// </summary>
		public static UIElement LocateForModel(object model)
		{
			var viewName = model.GetType().FullName.Replace(".ViewModels.", ".Views.");
			if (viewName.EndsWith("Model"))
				viewName = viewName.Substring(0, viewName.Length - "Model".Length);
			var viewType = AssemblySource.Select(a => a.GetType(viewName)).FirstOrDefault(t => t != null);
			return viewType == null
				? new TextBlock { Text = $"Cannot find view for {model.GetType()}." }
				: (UIElement)Activator.CreateInstance(viewType);
		}
	}

	public static class View
	{
		public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
			"Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

		public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

		public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

		/// <summary>
		/// Shows the model in the ContentControl through its located view; a string or null is
		/// shown as it is.
		/// </summary>
		private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var contentControl = (ContentControl)d;
			if (e.NewValue == null || e.NewValue is string)
			{
				contentControl.Content = e.NewValue;
				return;
			}
			var view = ViewLocator.LocateForModel(e.NewValue);
			ViewModelBinder.Bind(e.NewValue, view);
			contentControl.Content = view;
		}
	}

	public static class ViewModelBinder
	{
		private static readonly DataTemplate _itemTemplate = CreateItemTemplate();

		private static DataTemplate CreateItemTemplate()
		{
			var factory = new FrameworkElementFactory(typeof(ContentControl));
			factory.SetBinding(View.ModelProperty, new Binding());
			factory.SetValue(Control.IsTabStopProperty, false);
			return new DataTemplate { VisualTree = factory };
		}

		/// <summary>
		/// Sets the view's DataContext, attaches it to a view-aware model and binds each named
		/// element to the model's member of the same name, case ignored.
		/// </summary>
		public static void Bind(object model, UIElement view)
		{
			if (view is FrameworkElement frameworkElement)
			{
				frameworkElement.DataContext = model;
				foreach (var element in NamedElements(frameworkElement).ToArray())
					ApplyConvention(model, element);
			}
			(model as IViewAware)?.AttachView(view);
		}

		private static IEnumerable<FrameworkElement> NamedElements(DependencyObject parent)
		{
			foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<FrameworkElement>())
			{
				if (!string.IsNullOrEmpty(child.Name))
					yield return child;
				// A nested view is bound to its own model.
				if (child is UserControl)
					continue;
				foreach (var descendant in NamedElements(child))
					yield return descendant;
			}
		}

		private static void ApplyConvention(object model, FrameworkElement element)
		{
			var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
			var property = model.GetType().GetProperty(element.Name, flags);
			if (property == null)
			{
				var method = model.GetType().GetMethod(element.Name, flags, null, Type.EmptyTypes, null);
				if (element is ButtonBase button && method != null)
					button.Click += (sender, e) => method.Invoke(model, null);
				return;
			}

			var binding = new Binding(property.Name);
			switch (element)
			{
				case ToggleButton toggleButton:
					binding.Mode = BindingMode.TwoWay;
					toggleButton.SetBinding(ToggleButton.IsCheckedProperty, binding);
					break;
				case ContentControl contentControl:
					contentControl.SetBinding(View.ModelProperty, binding);
					break;
				case ItemsControl itemsControl:
					itemsControl.SetBinding(ItemsControl.ItemsSourceProperty, binding);
					if (itemsControl.ItemTemplate == null && string.IsNullOrEmpty(itemsControl.DisplayMemberPath))
						itemsControl.ItemTemplate = _itemTemplate;
					break;
				case TextBlock textBlock:
					textBlock.SetBinding(TextBlock.TextProperty, binding);
					break;
				case Image image:
					image.SetBinding(Image.SourceProperty, binding);
					break;
			}
		}
	}

	/// <summary>
	/// Runs Caliburn's UI work on the WPF dispatcher of the thread that created it.
	/// </summary>
	public class XamlPlatformProvider : IPlatformProvider
	{
		private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

		public bool InDesignMode => false;

		public bool PropertyChangeNotificationsOnUIThread => true;

		public void BeginOnUIThread(Action action) => _dispatcher.BeginInvoke(action);

		public Task OnUIThreadAsync(Func<Task> action) => _dispatcher.InvokeAsync(action).Task.Unwrap();

		public void OnUIThread(Action action)
		{
			if (_dispatcher.CheckAccess())
				action();
			else
				_dispatcher.Invoke(action);
		}

		public object GetFirstNonGeneratedView(object view) => view;

		public void ExecuteOnFirstLoad(object view, Action<object> handler)
		{
			if (!(view is FrameworkElement element) || element.IsLoaded)
			{
				handler(view);
				return;
			}
			RoutedEventHandler loaded = null;
			loaded = (sender, e) =>
			{
				element.Loaded -= loaded;
				handler(view);
			};
			element.Loaded += loaded;
		}

		public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
		{
			var element = (FrameworkElement)view;
			EventHandler updated = null;
			updated = (sender, e) =>
			{
				element.LayoutUpdated -= updated;
				handler(view);
			};
			element.LayoutUpdated += updated;
		}

		/// <summary>
		/// Closes the window of each of the model's views; a dialog result is given to a modal one.
		/// </summary>
		public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult) => cancellationToken =>
		{
			foreach (var window in views.OfType<DependencyObject>().Select(v => v as Window ?? Window.GetWindow(v)).Where(w => w != null).Distinct())
			{
				if (dialogResult != null && System.Windows.Interop.ComponentDispatcher.IsThreadModal)
					window.DialogResult = dialogResult;
				else
					window.Close();
			}
			return Task.CompletedTask;
		};
	}
}
