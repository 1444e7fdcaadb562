/*
 * Routes messages from code written against ILogger into the shared Logger, translating each
 * MessageType to a LogLevel and keeping a running count of errors. One instance is created on the
 * first read of Instance and reused after that.
 */
using ET9300Utilities.ApplicationHandler;

namespace ET9300Utilities.ET9300Project
{
  public class ApplicationLogger : ILogger
  {
    private static ApplicationLogger _Instance;
    public static ApplicationLogger Instance
    {
      get
      {
        if (_Instance == null)
          _Instance = new ApplicationLogger();
        return _Instance;
      }
    }



    /// <summary>
    /// Counts only messages passed with MessageType.Error to the typed overloads, and it is never
    /// reset.
    /// </summary>
    private int _NumErrors;
    public int NumErrors
    {
      get
      {
        return _NumErrors;
      }
    }

    public void NewMessage(string text)
    {
      Logger.Instance.AppendToLogger(LogLevel.Debug, text);
    }

    public void NewMessage(MessageType type, string text)
    {
      LogLevel level = LogLevel.Debug;
      switch (type)
      {
        case MessageType.Info:
          level = LogLevel.Info;
          break;
        case MessageType.Error:
          level = LogLevel.Error;
          ++_NumErrors;
          break;
        // Types other than Info and Error fall back to Debug and are not counted.
        default:
          level = LogLevel.Debug;
          break;
      }
      Logger.Instance.AppendToLogger(level, text);
    }

    public void NewMessage(MessageType type, string format, params object[] args)
    {
      // Formatting happens before the level mapping, so a format string that does not match its
      // arguments throws FormatException, and nothing is logged or counted.
      NewMessage(type, string.Format(format, args));
    }
  }
}
