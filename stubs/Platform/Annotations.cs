// Stand-in for the host platform's data annotations and code analyzer annotations (not available here).
using System.ComponentModel.DataAnnotations;

namespace RallavikSystems.Em2s.DataAnnotations
{
    /// <summary>Rejects an empty Guid.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class NotEmptyAttribute : ValidationAttribute
    {
        public NotEmptyAttribute() : base("The {0} field must not be empty.") { }

        public override bool IsValid(object? value) => value is not Guid guid || guid != Guid.Empty;
    }
}

namespace LordetroSmartSolutions.Em2s.CodeAnalyzers.Annotations
{
    /// <summary>Tells the code analyzers that a data sample argument is never a missing sample.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class NotMissingAttribute : Attribute { }
}
