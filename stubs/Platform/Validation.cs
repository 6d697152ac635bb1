// Stand-in for the host platform's helpers (not available here): argument validation, running async work
// synchronously, job progress and localizable strings.
using System.Globalization;
using System.Runtime.CompilerServices;
using Lordetro.Em2s.Security.Authorization.Core.Values;

namespace Lordetro.Em2s.Security.Authorization.Core.Values
{
    /// <summary>Kinds of identifiers that <see cref="ValidationHelper.IsValid"/> recognises.</summary>
    public enum CommonValidities
    {
        /// <summary>A reference to a stored attachment: a non-empty Guid.</summary>
        AttachmentReference
    }
}

namespace RallavikSystems.Em2s
{
    /// <summary>Argument checks that throw on a bad value and hand the value back otherwise.</summary>
    public static class ValidationHelper
    {
        public static T IsNotNull<T>(this T value, [CallerArgumentExpression(nameof(value))] string? name = null) =>
            value ?? throw new ArgumentNullException(name);

        public static string IsNotNullOrWhiteSpace(this string? value, [CallerArgumentExpression(nameof(value))] string? name = null) =>
            string.IsNullOrWhiteSpace(value) ? throw new ArgumentException("The value must not be null, empty or white space.", name) : value;

        public static Guid IsValidId(this Guid value, [CallerArgumentExpression(nameof(value))] string? name = null) =>
            value == Guid.Empty ? throw new ArgumentException("The identifier must not be empty.", name) : value;

        public static int IsGreaterOrEqualThan(this int value, int minimum, [CallerArgumentExpression(nameof(value))] string? name = null) =>
            value < minimum ? throw new ArgumentOutOfRangeException(name, value, $"The value must be greater than or equal to {minimum}.") : value;

        public static DateTime IsUtcDateTime(this DateTime value, [CallerArgumentExpression(nameof(value))] string? name = null) =>
            value.Kind != DateTimeKind.Utc ? throw new ArgumentException("The date time must be in UTC.", name) : value;

        /// <summary>Whether the text is a valid value of the given kind (the one kind: a non-empty Guid), handing on its parsed form.</summary>
        public static bool IsValid(string? value, CommonValidities validity, out Guid result) =>
            Guid.TryParse(value, out result) && result != Guid.Empty;
    }

    /// <summary>Runs asynchronous work to completion from synchronous code.</summary>
    public static class AsyncHelper
    {
        public static void RunSynchronously(Func<Task> work) => Task.Run(work).GetAwaiter().GetResult();

        public static T RunSynchronously<T>(Func<Task<T>> work) => Task.Run(work).GetAwaiter().GetResult();
    }

    /// <summary>Progress of a long-running job, as a count of steps done out of a total.</summary>
    public interface IProgress
    {
        void Report(int done, int total);
    }

    /// <summary>A text resolved in the current UI culture each time it is read.</summary>
    public sealed class LocalizableString
    {
        private readonly Func<string> resolve;

        private LocalizableString(Func<string> resolve) => this.resolve = resolve;

        public string Value => resolve();

        /// <summary>The text in the given culture.</summary>
        public string GetValue(CultureInfo culture)
        {
            var current = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = culture;
            try
            {
                return resolve();
            }
            finally
            {
                CultureInfo.CurrentUICulture = current;
            }
        }

        public static LocalizableString FromResource(Func<string> resource) => new(resource);

        public override string ToString() => Value;
    }
}
