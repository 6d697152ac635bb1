using System;

namespace Lordetro.Em2s.Application.Reporting;

/// <summary>
/// Report template category was not found in the repository.
/// </summary>
public sealed class ReportTemplateCategoryNotFoundException
        : Exception
{
    public ReportTemplateCategoryNotFoundException()
    {
    }

    public ReportTemplateCategoryNotFoundException(string message)
            : base(message)
    {
    }
}
