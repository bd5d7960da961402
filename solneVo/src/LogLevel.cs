namespace solneVo
{
    /// <summary>Severity of a log line, from least to most severe.</summary>
    public enum LogLevel
    {
        Info,
        Warning,
        Error
    }
}
