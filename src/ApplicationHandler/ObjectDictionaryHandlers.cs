namespace ET9300Utilities.ApplicationHandler
{
    /// <summary>
    /// Callback signatures for parse messages, progress and changes to entries; a value of -1 for
    /// cur and max is passed when no total is known.
    /// </summary>
    public delegate void NewParsingMessageHandler(MessageType type, string text);
    public delegate void ParsingProgressHandler(int cur, int max, string text);
    public delegate void EntryAddedHandler(EntryInfo ei);
    public delegate void EntryRemovedHandler(EntryInfo ei);
    public delegate void EntryGroupCollectionChanged();
    public delegate void PropertyChangedHandler(string propName);

    /// <summary>
    /// Definition of a message type.
    /// </summary>
    public enum MessageType
    {
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Definition message logger interface.
    /// </summary>
    public interface ILogger
    {
        #region Properties
        /// <summary>
        /// Gets The number of eccord as error have been occured.
        /// </summary>
        int NumErrors { get; }
        #endregion

        #region Public Functions
        /// <summary>
        /// Adds a text to message with a also given type.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="text"></param>
        void NewMessage(MessageType type, string text);

        /// <summary>
        /// Adds a text with a also given type.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        void NewMessage(MessageType type, string format, params object[] args);

        /// <summary>
        /// Adds a text to message without a given type.
        /// </summary>
        /// <param name="text"></param>
        void NewMessage(string text);
        #endregion
    }
}
