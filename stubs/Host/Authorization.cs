// Stand-in for the host platform's profile permissions and authorization checks (not available here).
using Microsoft.Extensions.Configuration;
using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// A permission of a module, granted to profiles; it may sit under a parent permission. Module, name
/// and display name only describe it to the host's screens, so the stand-in keeps its parent alone.
/// </summary>
public sealed class ProfilePermission
{
    private ProfilePermission(ProfilePermission? parent)
    {
        this.Parent = parent;
    }

    public ProfilePermission? Parent { get; }

    public static ProfilePermission Create(string moduleName, string name, LocalizableString displayName, ProfilePermission? parent = null)
    {
        return new ProfilePermission(parent);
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

/// <summary>
/// Keeps the grants per profile for the life of the host (singleton) and checks against those of the
/// current user's profile, the host setting "Host:CurrentUser:Profile". A permission counts as granted
/// when it, or a permission below it, is granted to that profile. Grants are per profile, so every node
/// gets the same answer.
/// </summary>
public sealed class ProfileAuthorization : IAuthorizationConfigurationContext, IAuthorizationChecker
{
    private readonly Dictionary<string, List<ProfilePermission>> grants = new();
    private readonly IConfiguration configuration;

    public ProfileAuthorization(IConfiguration configuration)
    {
        this.configuration = configuration;
    }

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

    public Task<bool> IsGrantedAsync(ProfilePermission permission, Guid hierarchyNodeId)
    {
        string? profile = this.configuration["Host:CurrentUser:Profile"];
        lock (this.grants)
        {
            bool isGranted = profile != null && this.grants.TryGetValue(profile, out List<ProfilePermission>? granted)
                && granted.Any(grant => IsSelfOrBelow(grant, permission));
            return Task.FromResult(isGranted);
        }
    }

    private static bool IsSelfOrBelow(ProfilePermission grant, ProfilePermission permission)
    {
        for (ProfilePermission? current = grant; current != null; current = current.Parent)
        {
            if (current == permission)
                return true;
        }

        return false;
    }
}
