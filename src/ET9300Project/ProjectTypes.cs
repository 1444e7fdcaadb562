namespace ET9300Utilities.ET9300Project
{
    /// <summary>
    /// Announces the progress of a long running job
    /// </summary>
    public delegate void ProgressUpdateHandler(int cur, int max, string text);

    /// <summary>
    /// State of a source code block (#if branch) during the code generation
    /// </summary>
    public enum SrcCodeType
    {
        unknown,
        active,
        inactive,
        unmanaged,
        unexpected
    }

    /// <summary>
    /// Severity of a settings conflict
    /// </summary>
    public enum ConflictType
    {
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Which settings are recalculated when a setting they depend on changes
    /// </summary>
    public enum DependentSettingChange
    {
        ApplyAll,
        ApplyReadOnly
    }

    /// <summary>
    /// Value type of a setting
    /// </summary>
    public enum SettingValueType
    {
        NotDefined,
        Boolean,
        String,
        Code,
        CodeBlock,
        Byte,
        Bytes,
        Hex,
        Uint16,
        Uint32
    }

    public enum SortOrder
    {
        ascending,
        descending
    }

    /// <summary>
    /// A flag that may be undefined (Null, also named Undefined)
    /// </summary>
    public enum Tristate
    {
        Null,
        True,
        False,
        Undefined = Null
    }

    /// <summary>
    /// Result of a project migration
    /// </summary>
    public struct MigrationResult
    {
        public bool succeed;
        public int Steps;
        public string ResultText;
        public bool HwInterfaceChanged;
        public bool ApplInterfaceChanged;
    }
}
