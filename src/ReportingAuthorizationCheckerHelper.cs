/*
 * Extension methods on IAuthorizationChecker that each ask whether one reporting permission is
 * granted at a given hierarchy node. Callers name the permission through the method instead of
 * passing ReportingHierarchicalPermissions fields, and each method returns the checker's task
 * directly without awaiting it.
 */
using Lordetro.Em2s.Application.Authorization;

namespace Lordetro.Em2s.Application.Reporting;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public static class ReportingAuthorizationCheckerHelper
{
    /// <summary>
    /// ListReports is the base permission for user reports: GenerateReports and EditReports are
    /// both created with it as their last argument, and the node enricher checks it before either
    /// of them.
    /// </summary>
    public static Task<bool> CanListReportsAsync(this IAuthorizationChecker authorizationChecker, Guid hierarchyNodeId)
    {
        return authorizationChecker.IsGrantedAsync(ReportingHierarchicalPermissions.ListReports, hierarchyNodeId);
    }
    
    public static Task<bool> CanGenerateReportsAsync(this IAuthorizationChecker authorizationChecker, Guid hierarchyNodeId)
    {
        return authorizationChecker.IsGrantedAsync(ReportingHierarchicalPermissions.GenerateReports, hierarchyNodeId);
    }
    
    public static Task<bool> CanEditReportsAsync(this IAuthorizationChecker authorizationChecker, Guid hierarchyNodeId)
    {
        return authorizationChecker.IsGrantedAsync(ReportingHierarchicalPermissions.EditReports, hierarchyNodeId);
    }
    
    /// <summary>
    /// The dynamic report checks never involve ListReports; GenerateDynamicReports is their entry
    /// permission, and EditDynamicReports is created with it as its last argument.
    /// </summary>
    public static Task<bool> CanGenerateDynamicReportsAsync(this IAuthorizationChecker authorizationChecker, Guid hierarchyNodeId)
    {
        return authorizationChecker.IsGrantedAsync(ReportingHierarchicalPermissions.GenerateDynamicReports, hierarchyNodeId);
    }
    
    public static Task<bool> CanEditDynamicReportsAsync(this IAuthorizationChecker authorizationChecker, Guid hierarchyNodeId)
    {
        return authorizationChecker.IsGrantedAsync(ReportingHierarchicalPermissions.EditDynamicReports, hierarchyNodeId);
    }
}
