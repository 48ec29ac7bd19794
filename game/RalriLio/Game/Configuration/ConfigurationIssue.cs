/*
 * A single finding from configuration validation, holding a severity, a code, a location path and
 * a message. GameSessionFactory joins the error findings into its exception text through ToString.
 */
namespace RalriLio.Game.Configuration
{
    public sealed class ConfigurationIssue
    {
        public ConfigurationIssue(
            ConfigurationIssueSeverity severity,
            ConfigurationIssueCode code,
            string path,
            string message)
        {
            Severity = severity;
            Code = code;
            // Null path or message is stored as an empty string, so readers of Path and Message
            // never get null.
            Path = path ?? string.Empty;
            Message = message ?? string.Empty;
        }

        public ConfigurationIssueSeverity Severity { get; }
        public ConfigurationIssueCode Code { get; }
        public string Path { get; }
        public string Message { get; }

        /// <summary>
        /// Formats as "Severity Code at Path: Message", with the enum names printed as text.
        /// </summary>
        public override string ToString() => $"{Severity} {Code} at {Path}: {Message}";
    }

    public enum ConfigurationIssueSeverity
    {
        Warning = 0,
        Error = 1
    }

    public enum ConfigurationIssueCode
    {
        MissingReference = 0,
        InvalidValue = 1,
        InvalidId = 2,
        DuplicateId = 3,
        OutOfBounds = 4,
        MissingCatalogEntry = 5,
        DuplicateDirection = 6
    }
}
