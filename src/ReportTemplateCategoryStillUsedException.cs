using System;

namespace Lordetro.Em2s.Application.Reporting;

/// <summary>
/// Report template category is still used and cannot be deleted.
/// </summary>
public sealed class ReportTemplateCategoryStillUsedException
        : Exception
{
    public ReportTemplateCategoryStillUsedException(string message)
            : base(message)
    {
    }
}
