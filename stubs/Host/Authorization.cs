// Stand-in for the host platform's profile permissions and authorization checks (not available here).
using Microsoft.Extensions.Configuration;
using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Authorization;

/// <summary>A permission of a module, granted to profiles; it may sit under a parent permission.</summary>
public sealed class ProfilePermission
{
    private ProfilePermission(string moduleName, string name, LocalizableString displayName, ProfilePermission? parent)
    {
        this.ModuleName = moduleName;
        this.Name = name;
        this.DisplayName = displayName;
        this.Parent = parent;
    }

    public string ModuleName { get; }

    public string Name { get; }

    public LocalizableString DisplayName { get; }

    public ProfilePermission? Parent { get; }

    public static ProfilePermission Create(string moduleName, string name, LocalizableString displayName, ProfilePermission? parent = null)
    {
        return new ProfilePermission(moduleName, name, displayName, parent);
    }
}

/// <summary>The profiles the platform knows; a user has one profile.</summary>
public static class PlatformProfiles
{
    public const string User = nameof(User);
    public const string Manager = nameof(Manager);
    public const string SystemAdministrator = nameof(SystemAdministrator);
}

/// <summary>Where modules grant their permissions to profiles at start-up.</summary>
public interface IAuthorizationConfigurationContext
{
    IAuthorizationConfigurationContext GrantPermissionsForProfile(string profile, params ProfilePermission[] permissions);
}

/// <summary>Answers whether the current user may use a permission on a hierarchy node.</summary>
public interface IAuthorizationChecker
{
    Task<bool> IsGrantedAsync(ProfilePermission permission, Guid hierarchyNodeId);
}

/// <summary>The grants per profile, kept for the life of the host (singleton).</summary>
public sealed class ProfilePermissionGrants : IAuthorizationConfigurationContext
{
    private readonly Dictionary<string, List<ProfilePermission>> grants = new();

    public IAuthorizationConfigurationContext GrantPermissionsForProfile(string profile, params ProfilePermission[] permissions)
    {
        lock (this.grants)
        {
            if (!this.grants.TryGetValue(profile, out List<ProfilePermission>? granted))
                this.grants[profile] = granted = new List<ProfilePermission>();
            granted.AddRange(permissions);
        }

        return this;
    }

    public IReadOnlyList<ProfilePermission> GetGrantedPermissions(string profile)
    {
        lock (this.grants)
            return this.grants.TryGetValue(profile, out List<ProfilePermission>? granted) ? granted.ToArray() : [];
    }
}

/// <summary>
/// Checks against the grants of the current user's profile, the host setting
/// "Host:CurrentUser:Profile". A permission counts as granted when it, or a permission below it,
/// is granted to that profile. Grants are per profile, so every node gets the same answer.
/// </summary>
public sealed class ProfileAuthorizationChecker : IAuthorizationChecker
{
    private readonly ProfilePermissionGrants grants;
    private readonly IConfiguration configuration;

    public ProfileAuthorizationChecker(ProfilePermissionGrants grants, IConfiguration configuration)
    {
        this.grants = grants;
        this.configuration = configuration;
    }

    public Task<bool> IsGrantedAsync(ProfilePermission permission, Guid hierarchyNodeId)
    {
        string? profile = this.configuration["Host:CurrentUser:Profile"];
        if (string.IsNullOrEmpty(profile))
            return Task.FromResult(false);

        bool granted = this.grants.GetGrantedPermissions(profile).Any(grant => IsSelfOrBelow(grant, permission));
        return Task.FromResult(granted);
    }

    private static bool IsSelfOrBelow(ProfilePermission grant, ProfilePermission permission)
    {
        for (ProfilePermission? current = grant; current != null; current = current.Parent)
        {
            if (current.ModuleName == permission.ModuleName && current.Name == permission.Name)
                return true;
        }

        return false;
    }
}
