/*
 * Forwards log messages to OdFileHandler's static message event and counts Error-typed ones in
 * NumErrors; untyped text goes out as Info, and formatted messages are formatted before being
 * counted.
 */
namespace ET9300Utilities.ApplicationHandler
{
    public class GenericApplicationLogger : ILogger
    {
        private int _NumErrors;

        public int NumErrors => _NumErrors;

        public void NewMessage(string text)
        {
            OdFileHandler.OnNewMessage(text);
        }

        public void NewMessage(MessageType type, string text)
        {
            OdFileHandler.OnNewMessage(type, text);
            if (type == MessageType.Error)
            {
                _NumErrors++;
            }
        }

        public void NewMessage(MessageType type, string format, params object[] args)
        {
            NewMessage(type, string.Format(format, args));
        }
    }
}
