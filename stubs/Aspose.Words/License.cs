// Stand-in for Aspose.Words' licence (a paid library, not available here): no licence is ever accepted.
namespace Aspose.Words;

/// <summary>The Word library's licence; the stand-in refuses every licence, so the check stays in force.</summary>
public class License
{
    public void SetLicense(Stream stream)
    {
        throw new InvalidOperationException("The licence was refused: the Aspose.Words stand-in accepts no licence.");
    }
}
