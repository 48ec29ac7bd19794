namespace RalriLio.Game.Configuration
{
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
