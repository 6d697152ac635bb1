/*
 * Returns the available report types as a read-only list, synchronously.
 */
using System.Collections.Generic;

namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportTypeService
{
    IReadOnlyList<IReportType> GetReportTypes();
}
