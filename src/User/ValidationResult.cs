/*
 * Holds error state and text. IsError starts as true, so a new instance counts as an error until
 * it is cleared.
 */
namespace Lordetro.Em2s.Application.Reporting.User;
public class ValidationResult
{
    public bool IsError { get; set; } = true;

    public string Error { get; set; } = null!;

    public string ErrorDescription { get; set; } = null!;
}
