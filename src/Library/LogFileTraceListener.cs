/*
 * Trace listener that writes to a file and prefixes each WriteLine with the current UTC time in
 * sortable form and, when one is given, the category. Write calls are not overridden and get no
 * prefix.
 */
using System;
using System.Diagnostics;

namespace MainApp.Library
{
    class LogFileTraceListener : TextWriterTraceListener
    {
        public LogFileTraceListener(string fileName) : base(fileName)
        {
            
        }

        public override void WriteLine(object o)
        {
            WriteLine(o, null);
        }

        public override void WriteLine(string message)
        {
            WriteLine(message, null);
        }

        public override void WriteLine(object o, string category)
        {
            // o.ToString() is called directly, so a null object throws here.
            WriteLine(o.ToString(), category);
        }

        public override void WriteLine(string message, string category)
        {
            var utcNow = DateTime.UtcNow;
            if (category != null)
            {
                // The "s" format gives yyyy-MM-ddTHH:mm:ss, followed by two spaces, the category,
                // a colon and the message.
                message = $"{utcNow:s}  {category}: {message}";
            }
            else
            {
                message = $"{utcNow:s}  {message}";
            }

            base.WriteLine(message);
        }
    }
}
