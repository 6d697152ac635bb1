// Stand-in for the host platform's SMTP service (not available here): messages go to a pickup folder.
using Microsoft.Extensions.Configuration;
using MimeKit;

namespace RallavikSystems.Em2s.Net.Mail;

public interface ISmtpService
{
    Task<SmtpMailSentResults> SendAsync(IEnumerable<MimeMessage> messages);
}

/// <summary>The outcome of sending one message.</summary>
public sealed class SmtpMailSentResult
{
    public Exception? Exception { get; init; }

    public bool HasError => this.Exception != null;
}

/// <summary>One result per message, in the order the messages were given.</summary>
public sealed class SmtpMailSentResults : System.Collections.ObjectModel.ReadOnlyCollection<SmtpMailSentResult>
{
    public SmtpMailSentResults(IList<SmtpMailSentResult> results)
        : base(results)
    {
    }
}

/// <summary>
/// Writes each message as an .eml file into the folder set by the host under
/// "Host:Smtp:PickupDirectory", creating it; a message that cannot be written gets a failed result.
/// </summary>
public sealed class PickupDirectorySmtpService : ISmtpService
{
    private readonly IConfiguration configuration;

    public PickupDirectorySmtpService(IConfiguration configuration)
    {
        this.configuration = configuration;
    }

    public Task<SmtpMailSentResults> SendAsync(IEnumerable<MimeMessage> messages)
    {
        var results = new List<SmtpMailSentResult>();
        foreach (MimeMessage message in messages)
        {
            try
            {
                string directory = this.configuration["Host:Smtp:PickupDirectory"]
                    ?? throw new InvalidOperationException("The host setting Host:Smtp:PickupDirectory is not set.");
                Directory.CreateDirectory(directory);
                using FileStream stream = File.Create(Path.Combine(directory, $"{Guid.NewGuid():N}.eml"));
                message.WriteTo(stream);
                results.Add(new SmtpMailSentResult());
            }
            catch (Exception exception)
            {
                results.Add(new SmtpMailSentResult { Exception = exception });
            }
        }

        return Task.FromResult(new SmtpMailSentResults(results));
    }
}
