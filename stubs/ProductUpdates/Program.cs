// Stand-in for the maker's product updater, which Check for Updates starts. Plain: it says what it
// is and exits.
using System;

namespace ProductUpdates
{
	internal static class Program
	{
		private static int Main()
		{
			Console.WriteLine("This stands in for the IXDEFEN product updater; it checks for no updates.");
			return 0;
		}
	}
}
