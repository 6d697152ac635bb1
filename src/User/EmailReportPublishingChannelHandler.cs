/*
 * Delivers a generated report by email as one publishing channel. HandleAsync resolves the
 * recipient address, renders the notification template for the subject and body, and attaches the
 * generated file. It then sends a single message through the SMTP service and turns a send failure
 * into a ReportException.
 */
using Microsoft.Extensions.Logging;
using MimeKit;
using RallavikSystems.Em2s;
using RallavikSystems.Em2s.Net.Mail;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Notification;
using Lordetro.Em2s.Application.Notification.Template;
using Lordetro.Em2s.Application.Reporting;
using Lordetro.Em2s.Application.Reporting.User;

namespace Lordetro.Em2s.Application.Reporting.User;

internal class EmailReportPublishingChannelHandler : ReportPublishingChannelHandlerBase<EmailReportPublishingChannel>
{
    #region Fields

    private readonly ILogger<EmailReportPublishingChannelHandler> logger;
    private readonly SiteApplication siteApplication;
    private readonly INotificationTemplateRenderer notificationRenderer;
    private readonly IUserManagementService userService;
    private readonly ISmtpService smtpService;

    #endregion

    #region Constructors

    public EmailReportPublishingChannelHandler(
        ILogger<EmailReportPublishingChannelHandler> logger,
        SiteApplication siteApplication,
        INotificationTemplateRenderer notificationRenderer,
        IUserManagementService userService,
        ISmtpService smtpService
        )
    {
        this.logger = logger;
        this.siteApplication = siteApplication;
        this.notificationRenderer = notificationRenderer;
        this.userService = userService;
        this.smtpService = smtpService;
    }

    #endregion

    #region Methods

    public override async Task HandleAsync(
        ReportPublishingContext context,
        EmailReportPublishingChannel options,
        CancellationToken cancellationToken = default
        )
    {
        Report report = context.Report;
        ReportGenerationResult generationResult = context.GeneratedReport;

        string? email = options.UserEmail;
        // The channel's own address takes precedence; the subscriber's account email is looked up
        // only when the channel has none.
        if (string.IsNullOrEmpty(email))
        {
            Authorization.User? subscriberUser = await userService.GetUserAsync(context.Subscriber);
            email = subscriberUser?.Email;
        }

        // A missing address and one MimeKit cannot parse both end here, so mailboxAddress is set
        // on every path that continues.
        if (string.IsNullOrEmpty(email) || !MailboxAddress.TryParse(email, out MailboxAddress? mailboxAddress))
        {
            throw new ReportException($"Invalid subscriber email address. [Subscriber: '{context.Subscriber}'] [Email: '{email}']");
        }

        logger.LogDebug("Sending report {ReportId} to {UserEmail}...", report.Id, email);

        // The renderer receives these attributes with the model below. The language comes from the
        // report, not from the subscriber.
        var notificationContext = new NotificationTemplateDescriptorContext
        {
            Attributes = new Dictionary<string, string>
            {
                { "type", "em2s-report-subscription" },
                { "lang", report.LanguageCode }
            }
        };

        var model = new
        {
            ReportName = report.Name,
            ApplicationName = siteApplication.Name
        };

        NotificationRender notification = await notificationRenderer.RenderAsync(model, notificationContext, cancellationToken);

        // The file is attached as a base64-encoded generic binary stream under the generation
        // result's file name.
        var attachmentBodyPart = new MimePart(new ContentType("application", "octet-stream"))
        {
            Content = new MimeContent(new MemoryStream(generationResult.Content)),
            ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
            ContentTransferEncoding = ContentEncoding.Base64,
            FileName = generationResult.FileName
        };

        var multipart = new Multipart("mixed");
        // The rendered content type is used as the text subtype, for example "html"; when it is
        // null the body is sent as text/plain.
        multipart.Add(new TextPart(notification.ContentType ?? "plain") { Text = notification.Content });
        multipart.Add(attachmentBodyPart);

        var emailMessage = new MimeMessage { Subject = notification.Title, Body = multipart };
        emailMessage.To.Add(mailboxAddress);

        // Exactly one message is sent, so exactly one result is expected. A failed send rethrows
        // its exception wrapped in a ReportException.
        SmtpMailSentResults results = await smtpService.SendAsync(new[] { emailMessage });
        SmtpMailSentResult result = results.Single();
        if (result.HasError)
        {
            throw new ReportException("An error occured while sending the email.", result.Exception!);
        }
    }

    #endregion
}
