/*
 * Validation attribute that rejects Guid.Empty but accepts null and values of any other type,
 * taking its error message from ReportingResources under the attribute's own name.
 */
using System.ComponentModel.DataAnnotations;
using Lordetro.Em2s.Application.Reporting;

namespace Lordetro.Em2s.Application;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public class GuidNotEmptyAttribute : ValidationAttribute
{
    private const string DefaultErrorMessage = "The {0} field must not be empty";

    public GuidNotEmptyAttribute() : base(DefaultErrorMessage)
    {
        ErrorMessageResourceType = typeof(ReportingResources);
        ErrorMessageResourceName = nameof(GuidNotEmptyAttribute);
    }

    public override bool IsValid(object? value)
    {
        // Null counts as valid, so pair this attribute with [Required] to reject missing values.
        if (value == null)
        {
            return true;
        }

        // Non-Guid values pass, so a string "x" is valid; only a Guid equal to Guid.Empty fails.
        return value is not Guid guid || guid != Guid.Empty;
    }
}
