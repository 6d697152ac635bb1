/*
 * Shared constants for the reporting module: module and feature-flag names, the default template
 * file, Excel size limits per format, and fixed cell positions and sheet names used in generated
 * workbooks.
 */
using Lordetro.Em2s.Application.Hierarchy;

namespace Lordetro.Em2s.Application.Reporting;

internal static class ReportConstants
{
    public const string ModuleName = "ReportingModule";

    public const string DynamicReportsFeatureFlag = "DynamicReports";

    public const string DefaultReportTemplateFileName = "default.xlsx";

    /// <summary>
    /// Static readonly rather than const, so the value is read from DefaultHierarchyDefinitions
    /// when this class is first initialized and is not copied into callers at compile time.
    /// </summary>
    public static readonly string DefaultReportHierarchy = DefaultHierarchyDefinitions.WorkspaceHierarchy;

    public static class Excel
    {
        public static class XlsFormat
        {
            /// <summary>
            /// Legacy .xls limits: 65536 is 2^16 rows and 256 is 2^8 columns.
            /// </summary>
            public const int MaxRows = 65536;
            public const int MaxColumns = 256;
        }

        public static class XlsxFormat
        {
            /// <summary>
            /// .xlsx limits: 1048576 is 2^20 rows and 16384 is 2^14 columns.
            /// </summary>
            public const int MaxRows = 1048576;
            public const int MaxColumns = 16384;
        }
    }

    public static class Worksheet
    {
        public static class Data
        {
            /// <summary>
            /// Row and column indexes on the data sheet; the V1 variants move content down one row,
            /// so the generation date goes from row 0 to row 1 and data starts at row 2 instead of
            /// row 1.
            /// </summary>
            public const int GenerationDateRow = 0;
            public const int GenerationDateLabelColumn = 1;
            public const int GenerationDateColumn = 2;
            public const int GenerationDateRowV1 = 1;
            public const int IntervalStartRow = 0;
            public const int IntervalStartColumn = 0;
            public const int IntervalEndRow = 1;
            public const int IntervalEndColumn = 0;
            public const int StartRow = 1;
            public const int StartRowV1 = 2;
        }

        public static class Names
        {
            public const string HeaderWorksheetName = "Header";
            public const string ErrorWorksheetName = "Errors";
            public const string CommentWorksheetName = "Comments";
            public const string DataWorksheetName = "Data";
            /// <summary>
            /// Three placeholders, so string.Format(pattern, "Data", 2, 5) yields "Data_C2_R5".
            /// </summary>
            public const string ExceededPattern = "{0}_C{1}_R{2}";
        }
    }
}
