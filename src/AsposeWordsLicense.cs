/*
 * Reads the Aspose.Words license file embedded in this assembly and applies it through the
 * library's License type.
 */
using System.Reflection;
using Aspose.Words;

namespace Lordetro.Em2s.Application.Reporting;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public static class AsposeWordsLicense
{
    /// <summary>
    /// Embedded resource names are built from the assembly's default namespace plus folder path, so
    /// moving or renaming the .lic file changes this name and the lookup then throws below.
    /// </summary>
    private const string LicenseResourceName = "Lordetro.Em2s.Application.Reporting.AsposeLicense.Aspose.Words.lic";

    // Sets or activates the Aspose.Words.dll license
    public static void SetAsposeLicense()
    {
        using Stream licenseStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(LicenseResourceName)
            ?? throw new InvalidOperationException("The Aspose license file was not found");
        var license = new License();
        license.SetLicense(licenseStream);
    }
}
