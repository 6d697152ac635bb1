/*
 * Defines the reporting module's five profile permissions, each identified by the module name and
 * its own field name and given a localized label. The optional last argument to
 * ProfilePermission.Create links a permission to another one. GenerateReports and EditReports both
 * point to ListReports, and EditDynamicReports points to GenerateDynamicReports.
 */
using Lordetro.Em2s.Application.Authorization;

namespace Lordetro.Em2s.Application.Reporting;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public static class ReportingHierarchicalPermissions
{
    /// <summary>
    /// Declared first because later fields read it during initialization; static fields initialize
    /// in textual order, so moving it below them would pass null.
    /// </summary>
    public static readonly ProfilePermission ListReports = ProfilePermission.Create(
        ReportConstants.ModuleName,
        nameof(ListReports),
        RallavikSystems.Em2s.LocalizableString.FromResource(() => ReportingAuthorizationResources.ListReportsPermission));

    public static readonly ProfilePermission GenerateReports = ProfilePermission.Create(
        ReportConstants.ModuleName,
        nameof(GenerateReports),
        RallavikSystems.Em2s.LocalizableString.FromResource(() => ReportingAuthorizationResources.GenerateReportsPermission),
        ListReports);
    
    public static readonly ProfilePermission EditReports = ProfilePermission.Create(
        ReportConstants.ModuleName,
        nameof(EditReports),
        RallavikSystems.Em2s.LocalizableString.FromResource(() => ReportingAuthorizationResources.EditReportsPermission),
        ListReports);
    
    /// <summary>
    /// Has no link to ListReports, so dynamic report access stands apart from user report listing.
    /// </summary>
    public static readonly ProfilePermission GenerateDynamicReports = ProfilePermission.Create(
        ReportConstants.ModuleName,
        nameof(GenerateDynamicReports),
        RallavikSystems.Em2s.LocalizableString.FromResource(() => ReportingAuthorizationResources.GenerateDynamicReportsPermission));
    
    /// <summary>
    /// Must stay below GenerateDynamicReports for the same textual-order rule, or its link argument
    /// would be null.
    /// </summary>
    public static readonly ProfilePermission EditDynamicReports = ProfilePermission.Create(
        ReportConstants.ModuleName,
        nameof(EditDynamicReports),
        RallavikSystems.Em2s.LocalizableString.FromResource(() => ReportingAuthorizationResources.EditDynamicReportsPermission),
        GenerateDynamicReports);
}
