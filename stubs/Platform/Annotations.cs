// Stand-in for the host platform's data annotations and code analyzer annotations (not available here).
using System.ComponentModel.DataAnnotations;

namespace RallavikSystems.Em2s.DataAnnotations
{
    /// <summary>Rejects an empty Guid, an empty string and an empty collection; null passes.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class NotEmptyAttribute : ValidationAttribute
    {
        public NotEmptyAttribute() : base("The {0} field must not be empty.") { }

        public override bool IsValid(object? value) => value switch
        {
            Guid guid => guid != Guid.Empty,
            string text => text.Length > 0,
            System.Collections.IEnumerable items => items.GetEnumerator().MoveNext(),
            _ => true
        };
    }
}

namespace LordetroSmartSolutions.Em2s.CodeAnalyzers.Annotations
{
    /// <summary>Tells the code analyzers that a data sample argument is never a missing sample.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class NotMissingAttribute : Attribute { }
}
