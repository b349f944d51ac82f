/*
 * Writes two lines through LogFileTraceListener to a new temp file. Each line must start with a
 * seconds-precision timestamp and two spaces. When a category is given, "Category: " comes before
 * the message.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using MainApp.Library;
using Xunit;

namespace MainApp.Tests
{
	public class LogFileTraceListenerTests
	{
		[Fact]
		public void LinesStartWithTheTimeAndTheCategoryWhenGiven()
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
			// The listener is disposed before the file is read, so its writes are complete and the
			// file is closed.
			using (var listener = new LogFileTraceListener(path))
			{
				listener.WriteLine("with category", "Tool");
				listener.WriteLine("without category");
			}

			var lines = File.ReadAllLines(path);
			// Passing "Tool" as the category puts "Tool: " between the timestamp and the message.
			Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d  Tool: with category$"), lines[0]);
			Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d  without category$"), lines[1]);
		}
	}
}
