/*
 * Settings with an attachment retention duration that defaults to one day, plus a constant key
 * string.
 */
using System;

namespace Lordetro.Em2s.Application.Reporting.User;

public class UserReportOptions
{
    public const string Key = "Em2s:ReportOptions:User";

    private static readonly TimeSpan DefaultRetentionDuration = TimeSpan.FromDays(1);

    public TimeSpan AttachmentRetentionDuration { get; set; } = DefaultRetentionDuration;
}
