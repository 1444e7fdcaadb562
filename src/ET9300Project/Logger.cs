using System;
using System.Diagnostics;
using System.Text;

namespace ET9300Utilities.ET9300Project
{
    /// <summary>
    /// Level of a log message (the upper case names are the same levels)
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Verbose,
        Info,
        Warning,
        Error,
        INFO = Info,
        WARNING = Warning,
        ERROR = Error
    }

    /// <summary>
    /// Part of the tool that writes a log message
    /// </summary>
    public enum SscModule
    {
        Codegenerator,
        ConfigGen,
        ESIParser,
        ENI,
        EPLANNER
    }

    /// <summary>
    /// The tool's log: messages and the current status are written to the trace listeners
    /// (category "SSC &lt;module&gt; &lt;level&gt;").
    /// </summary>
    public class Logger
    {
        private static Logger _Instance;

        public static Logger Instance
        {
            get
            {
                if (_Instance == null)
                    _Instance = new Logger();
                return _Instance;
            }
        }

        private Logger()
        {
        }

        public void AppendToLogger(string format, params object[] args)
        {
            AppendToLogger(SscModule.Codegenerator, LogLevel.Info, format, args);
        }

        /// <summary>
        /// Writes the message with the exception's reason as an error.
        /// </summary>
        public void AppendToLogger(string text, Exception ex)
        {
            AppendToLogger(SscModule.Codegenerator, LogLevel.Error, "{0}: {1}", text, ex?.Message);
        }

        public void AppendToLogger(LogLevel level, string format, params object[] args)
        {
            AppendToLogger(SscModule.Codegenerator, level, format, args);
        }

        public void AppendToLogger(LogLevel level, StringBuilder text)
        {
            AppendToLogger(SscModule.Codegenerator, level, "{0}", text);
        }

        public void AppendToLogger(Exception ex)
        {
            AppendToLogger(SscModule.Codegenerator, ex);
        }

        public void AppendToLogger(SscModule module, string format, params object[] args)
        {
            AppendToLogger(module, LogLevel.Info, format, args);
        }

        /// <summary>
        /// Writes the message; the text is formatted only when arguments are given.
        /// </summary>
        public void AppendToLogger(SscModule module, LogLevel level, string format, params object[] args)
        {
            string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
            Trace.WriteLine(text, string.Format("SSC {0} {1}", module, level));
        }

        /// <summary>
        /// Writes the exception and its inner exceptions as an error.
        /// </summary>
        public void AppendToLogger(SscModule module, Exception ex)
        {
            for (; ex != null; ex = ex.InnerException)
                AppendToLogger(module, LogLevel.Error, ex.Message);
        }

        public void UpdateStatus(string status)
        {
            Trace.WriteLine(status, "SSC Status");
        }
    }
}
