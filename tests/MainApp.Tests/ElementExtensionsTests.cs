/*
 * Checks the order in which LocalizedElement picks a String child under a temporarily switched UI
 * culture. It tries the exact culture first, then its parent, then the first entry.
 */
using System.Globalization;
using System.Threading;
using System.Xml.Linq;
using MainApp.Library;
using Xunit;

namespace MainApp.Tests
{
	public class ElementExtensionsTests
	{
		private static string LocalizedIn(string cultureName, string xml)
		{
			// The previous UI culture is saved and restored in finally, so later code on this
			// thread keeps its culture even if parsing throws.
			var culture = Thread.CurrentThread.CurrentUICulture;
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
			try
			{
				return XElement.Parse(xml).LocalizedElement("String").Value;
			}
			finally
			{
				Thread.CurrentThread.CurrentUICulture = culture;
			}
		}

		[Fact]
		public void TakesTheUICultureThenItsParentThenTheFirst()
		{
			var xml = @"<Name><String Culture=""en-US"">Card</String><String Culture=""de"">Karte</String><String Culture=""de-AT"">Kartn</String></Name>";

			Assert.Equal("Kartn", LocalizedIn("de-AT", xml));
			// de-CH has no entry, so its parent de gives Karte. fr-FR matches neither fr-FR nor
			// fr, so the first entry, en-US Card, is taken.
			Assert.Equal("Karte", LocalizedIn("de-CH", xml));
			Assert.Equal("Card", LocalizedIn("fr-FR", xml));
		}
	}
}
