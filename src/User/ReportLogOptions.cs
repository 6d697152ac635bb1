/*
 * Report log settings, where retention defaults to 60 days and has no setter.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public class ReportLogOptions
{
    public const string Log = "Log";
    public int ExecutionLogDaysKept { get; } = 60;
}
