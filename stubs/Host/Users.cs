// Stand-in for the host platform's user management (not available here).
using Microsoft.Extensions.Configuration;

namespace Lordetro.Em2s.Application.Authorization;

public sealed class User
{
    public string? Email { get; init; }
}

public interface IUserManagementService
{
    Task<User?> GetUserAsync(string userId);
}

/// <summary>Users known to the host, read from the settings "Host:Users:&lt;id&gt;:Email".</summary>
public sealed class ConfigurationUserManagementService : IUserManagementService
{
    private readonly IConfiguration configuration;

    public ConfigurationUserManagementService(IConfiguration configuration)
    {
        this.configuration = configuration;
    }

    public Task<User?> GetUserAsync(string userId)
    {
        IConfigurationSection section = this.configuration.GetSection($"Host:Users:{userId}");
        return Task.FromResult(section.Exists() ? new User { Email = section["Email"] } : null);
    }
}
