// Stand-in for the trace writer of the automation framework's common library, which no package
// registry serves: error lines are written to standard error.
using System;
using System.IO;

namespace ArtOfTest.Common
{
    public static class TraceInfo
    {
        /// <summary>
        /// Takes a format string and its arguments, as TextWriter.WriteLine does.
        /// </summary>
        public static TextWriter Error
        {
            get { return Console.Error; }
        }
    }
}
