// Stand-in for the maker's IXDEFEN.Wizards library: a wizard window that shows one page at a time
// with a Finish and a Cancel button.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace IXDEFEN.Wizards
{
	public interface IPage
	{
		void Initialize(IPageContext context);
	}

	public interface IPageContext
	{
		event EventHandler Activated;

		INavigator Navigator { get; }
	}

	public interface INavigator
	{
		NavigationElements Elements { get; }

		void NavigateTo(IPage page, NavigateOptions options = NavigateOptions.Forward);
	}

	public enum NavigationElementState
	{
		Visible,
		Disabled,
		Hidden
	}

	public enum NavigateOptions
	{
		Forward,
		Backward
	}

	public class NavigationElements
	{
		public NavigationElement Finish { get; } = new NavigationElement("Finish");
		public NavigationElement Cancel { get; } = new NavigationElement("Cancel");
	}

	public class NavigationElement : PropertyChangedBase
	{
		private string _text;
		private NavigationElementState _state;

		public NavigationElement(string text)
		{
			_text = text;
		}

		public event EventHandler<CancelEventArgs> Invoking;
		public event EventHandler Invoked;

		public string Text
		{
			get => _text;
			set => Set(ref _text, value);
		}

		public NavigationElementState State
		{
			get => _state;
			set => Set(ref _state, value);
		}

		/// <summary>
		/// Raises Invoking, then Invoked unless a handler cancelled.
		/// </summary>
		public void Invoke()
		{
			var e = new CancelEventArgs();
			Invoking?.Invoke(this, e);
			if (!e.Cancel)
				Invoked?.Invoke(this, EventArgs.Empty);
		}
	}
}

namespace IXDEFEN.Wizards.ViewModels
{
	public class WizardWindowViewModel : Screen, INavigator
	{
		private IPage _currentPage;
		private NavigationElements _elements = new NavigationElements();

		public IList<IPage> Pages { get; } = new List<IPage>();

		public IPage CurrentPage
		{
			get => _currentPage;
			private set => Set(ref _currentPage, value);
		}

		public NavigationElements Elements
		{
			get => _elements;
			private set => Set(ref _elements, value);
		}

		protected override async Task OnInitializedAsync(CancellationToken cancellationToken)
		{
			await base.OnInitializedAsync(cancellationToken);
			NavigateTo(Pages[0]);
		}

		/// <summary>
		/// Gives the page fresh elements, initializes it, then raises its Activated. Cancel closes
		/// the wizard once its handlers have run.
		/// </summary>
		public void NavigateTo(IPage page, NavigateOptions options = NavigateOptions.Forward)
		{
			var elements = new NavigationElements();
			elements.Cancel.Invoked += (sender, e) => TryCloseAsync();
			Elements = elements;
			CurrentPage = page;
			var context = new PageContext(this);
			page.Initialize(context);
			context.Activate();
		}

		private class PageContext : IPageContext
		{
			public PageContext(INavigator navigator)
			{
				Navigator = navigator;
			}

			public event EventHandler Activated;

			public INavigator Navigator { get; }

			public void Activate() => Activated?.Invoke(this, EventArgs.Empty);
		}
	}
}
