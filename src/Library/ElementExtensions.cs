/*
 * Picks the child element with the given name that best fits the current thread's UI culture: an
 * exact Culture match first, then one for the parent culture, then the first child with that name.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Threading;

namespace MainApp.Library
{
    static class ElementExtensions
    {
        public static XElement LocalizedElement(this XElement parent, string name)
        {
            var elements = parent.Elements(name).ToArray();
            var currentCultureInfo = Thread.CurrentThread.CurrentUICulture;
            // Example: under UI culture de-CH this tries Culture "de-CH", then "de", then the
            // first element. First throws if no child has the name.
            var element =
                elements.Where(s => s.Attribute("Culture")?.Value == currentCultureInfo.Name).FirstOrDefault()
                ?? (currentCultureInfo.Parent is CultureInfo parentCultureInfo ? elements.Where(s => s.Attribute("Culture")?.Value == parentCultureInfo.Name).FirstOrDefault() : null)
                ?? elements.First();

            return element;
        }
    }
}
