namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// This is a registration of a report content provider.
    /// </summary>
    /// <param name="Id">The identifier of the report content provider, which is unique for each registration.</param>
    /// <param name="ReportContentProviderType">The type of the report content provider that will be instantiated for the report generation process.</param>
    internal record ReportContentProviderRegistration(string Id, Type ReportContentProviderType);
}
