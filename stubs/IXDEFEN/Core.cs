// Stand-in for the maker's IXDEFEN.Core library: the members this program calls.
using System;

namespace IXDEFEN.Core
{
	public abstract class Disposable : IDisposable
	{
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected abstract void Dispose(bool disposing);
	}

	public interface IStartable
	{
		void Start();
	}

	public static class ExceptionExtensions
	{
		/// <summary>
		/// The single inner exception of an AggregateException, innermost; any other exception is
		/// returned as it is.
		/// </summary>
		public static Exception Unwrap(this Exception exception)
		{
			while (exception is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
			{
				exception = aggregate.InnerExceptions[0];
			}
			return exception;
		}
	}
}

namespace IXDEFEN.Linq
{
	using System.Collections.Generic;

	public static class EnumerableExtensions
	{
		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (var item in source)
			{
				action(item);
			}
		}
	}
}
