// Stand-in for Aspose.Words' reporting engine (a paid library, not available here): fills the
// <<[expr]>> and <<foreach [x in expr]>>...<</foreach>> tags of a document's paragraph text,
// evaluating member paths, indexers and method calls on the data sources by reflection (a member a
// source lacks is read through its string indexer).
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Words.Reporting;

/// <summary>
/// This stub has only two flags; Aspose.Words' ReportBuildOptions also has AllowMissingMembers,
/// under which a member the data lacks gives null instead of an error.
/// </summary>
[Flags]
public enum ReportBuildOptions
{
    /// <summary>A template error is written into the text in place of its tag instead of thrown.</summary>
    InlineErrorText = 1,

    /// <summary>Paragraphs that held tags and are left empty are dropped.</summary>
    RemoveEmptyParagraphs = 2
}

/// <summary>Builds a report from a template document and named data sources.</summary>
public class ReportingEngine
{
    // Paragraphs are joined with this break, so a foreach may span paragraphs and repeat them.
    private const char ParagraphBreak = '\u2029';

    // Marks where a tag stood, so a paragraph left empty by its tags can be told from one empty in the template.
    private const char TagMark = '\u0001';

    private static readonly Regex TagPattern = new(@"<<([^\u2029]*?)>>");
    private static readonly Regex ForeachPattern = new(@"^foreach\s*\[\s*([A-Za-z_]\w*)\s+in\s+(.+)\]$", RegexOptions.Singleline);

    /// <summary>Types whose static members templates may use by the type's name.</summary>
    public ICollection<Type> KnownTypes { get; } = new List<Type>();

    public ReportBuildOptions Options { get; set; }

    /// <summary>Fills the document's tags; each data source is reached by the name at the same index.</summary>
    public void BuildReport(Document document, object[] dataSources, string[] dataSourceNames)
    {
        var scope = new Dictionary<string, object?>();
        for (var i = 0; i < dataSources.Length; i++)
        {
            scope[dataSourceNames[i]] = dataSources[i];
        }

        var output = new StringBuilder();
        this.Render(Parse(string.Join(ParagraphBreak, document.Paragraphs)), scope, output);

        var removeEmpty = this.Options.HasFlag(ReportBuildOptions.RemoveEmptyParagraphs);
        document.Paragraphs = output.ToString().Split(ParagraphBreak)
            .Where(p => !removeEmpty || p.Length == 0 || p.Any(c => c != TagMark))
            .Select(p => p.Replace(TagMark.ToString(), string.Empty))
            .ToList();
    }

    private static List<Node> Parse(string template)
    {
        var root = new List<Node>();
        var current = root;
        var open = new Stack<(Node Foreach, List<Node> Parent)>();
        var position = 0;
        foreach (Match match in TagPattern.Matches(template))
        {
            if (match.Index > position)
            {
                current.Add(new Node(template[position..match.Index]));
            }

            position = match.Index + match.Length;
            var tag = match.Groups[1].Value.Trim();
            var foreachMatch = ForeachPattern.Match(tag);
            if (tag == "/foreach")
            {
                if (open.Count == 0)
                {
                    current.Add(new Node(null, match.Value) { Error = "<</foreach>> has no matching <<foreach>>." });
                }
                else
                {
                    current = open.Pop().Parent;
                }
            }
            else if (foreachMatch.Success)
            {
                var node = new Node(null, match.Value, foreachMatch.Groups[2].Value, foreachMatch.Groups[1].Value, new List<Node>());
                current.Add(node);
                open.Push((node, current));
                current = node.Body!;
            }
            else if (tag.Length >= 2 && tag[0] == '[' && tag[^1] == ']')
            {
                // Only a tag that is wholly [expr] is read here, so a tag with a format switch
                // after the bracket, such as <<[Date]:"d">>, falls to the unknown-syntax case.
                // Aspose.Words reads such a switch and formats the value with it.
                current.Add(new Node(null, match.Value, tag[1..^1]));
            }
            else
            {
                // Every tag other than an expression or foreach ends here in this stub, <<if>>
                // among them, and is reported as unknown syntax. Aspose.Words supports conditional
                // and other tags.
                current.Add(new Node(null, match.Value) { Error = "Unknown tag syntax." });
            }
        }

        if (position < template.Length)
        {
            current.Add(new Node(template[position..]));
        }

        foreach (var (node, _) in open)
        {
            node.Error = "<<foreach>> has no matching <</foreach>>.";
        }

        return root;
    }

    private void Render(List<Node> nodes, Dictionary<string, object?> scope, StringBuilder output)
    {
        foreach (var node in nodes)
        {
            if (node.Text != null)
            {
                output.Append(node.Text);
                continue;
            }

            output.Append(TagMark);
            try
            {
                if (node.Error != null)
                {
                    throw new InvalidOperationException(node.Error);
                }

                var value = new Evaluator(node.Expression!, scope, this.KnownTypes).Run();
                if (node.Body == null)
                {
                    output.Append(value is IFormattable formattable
                        ? formattable.ToString(null, CultureInfo.CurrentCulture)
                        : value?.ToString());
                }
                else
                {
                    if (value is not IEnumerable items || value is string)
                    {
                        throw new InvalidOperationException($"'{node.Expression}' is not a sequence.");
                    }

                    foreach (var item in items)
                    {
                        output.Append(TagMark);
                        this.Render(node.Body, new Dictionary<string, object?>(scope) { [node.Variable!] = item }, output);
                        output.Append(TagMark);
                    }
                }
            }
            catch (Exception exception)
            {
                var message = (exception is TargetInvocationException { InnerException: { } inner } ? inner : exception).Message;
                if (!this.Options.HasFlag(ReportBuildOptions.InlineErrorText))
                {
                    throw new InvalidOperationException($"Template error in {node.Tag}: {message}", exception);
                }

                output.Append($"Error! {node.Tag}: {message}");
            }

            output.Append(TagMark);
            if (node.Error != null && node.Body != null)
            {
                // An unclosed foreach keeps the text after it.
                this.Render(node.Body, scope, output);
            }
        }
    }

    /// <summary>
    /// A piece of template: plain text, an expression tag, or a foreach tag with its body.
    /// </summary>
    private sealed record Node(string? Text, string Tag = "", string? Expression = null, string? Variable = null, List<Node>? Body = null)
    {
        public string? Error { get; set; }
    }

    /// <summary>
    /// Reads and evaluates one expression: a name (data source, foreach variable or known type) or a
    /// literal, followed by .Member, .Method(args) and [index args]; arguments are expressions too.
    /// </summary>
    private sealed class Evaluator(string text, IReadOnlyDictionary<string, object?> scope, IEnumerable<Type> knownTypes)
    {
        private int position;

        /// <summary>
        /// This stub reads no operators or lambdas. An expression such as a + b stops at '+', and
        /// Run reports it as unexpected. Aspose.Words evaluates C#-like operators and lambda
        /// expressions in its tags.
        /// </summary>
        public object? Run()
        {
            var value = this.Expression();
            this.SkipSpaces();
            return this.position < text.Length ? throw this.Error($"Unexpected '{text[this.position]}'") : value;
        }

        private object? Expression()
        {
            this.SkipSpaces();
            object? value = null;
            Type? type = null;
            var c = this.position < text.Length ? text[this.position] : '\0';
            if (c is '"' or '\u201c' or '\u201d')
            {
                value = this.StringLiteral();
            }
            else if (char.IsDigit(c) || c == '-')
            {
                value = this.Number();
            }
            else
            {
                var name = this.Identifier();
                switch (name)
                {
                    case "null":
                        break;
                    case "true" or "false":
                        value = name == "true";
                        break;
                    default:
                        if (!scope.TryGetValue(name, out value))
                        {
                            type = knownTypes.FirstOrDefault(t => t.Name == name) ?? throw this.Error($"Unknown name '{name}'");
                        }

                        break;
                }
            }

            while (true)
            {
                this.SkipSpaces();
                if (this.Take('.'))
                {
                    var member = this.Identifier();
                    this.SkipSpaces();
                    value = this.Take('(') ? Call(type, value, member, this.Arguments(')')) : Get(type, value, member);
                    type = null;
                }
                else if (type == null && this.Take('['))
                {
                    value = Index(value, this.Arguments(']'));
                }
                else
                {
                    return type == null ? value : throw this.Error($"'{type.Name}' is a type, not a value");
                }
            }
        }

        private static object? Get(Type? type, object? target, string name)
        {
            var owner = type ?? target?.GetType() ?? throw new InvalidOperationException($"Cannot read '{name}' of null.");
            var flags = BindingFlags.Public | (type != null ? BindingFlags.Static : BindingFlags.Instance);
            var property = owner.GetProperties(flags).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
            if (property != null)
            {
                return property.GetValue(target);
            }

            if (owner.GetField(name, flags) is { } field)
            {
                return field.GetValue(target);
            }

            // An object that holds its values by name (a string indexer) gives a member it lacks through that indexer.
            var indexer = owner.GetProperties(flags).FirstOrDefault(p => p.GetIndexParameters() is [{ ParameterType: var key }] && key == typeof(string));
            return (indexer ?? throw new InvalidOperationException($"'{owner.Name}' has no member '{name}'.")).GetValue(target, [name]);
        }

        private static object? Call(Type? type, object? target, string name, object?[] arguments)
        {
            var owner = type ?? target?.GetType() ?? throw new InvalidOperationException($"Cannot call '{name}' on null.");
            var flags = BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.OptionalParamBinding
                | (type != null ? BindingFlags.Static : BindingFlags.Instance);
            return owner.InvokeMember(name, flags, null, target, arguments, CultureInfo.CurrentCulture);
        }

        private static object? Index(object? target, object?[] arguments)
        {
            if (target is IList list && arguments is [int index])
            {
                return list[index];
            }

            // The empty name reaches the type's default member, its indexer.
            return (target ?? throw new InvalidOperationException("Cannot index null.")).GetType().InvokeMember(
                string.Empty, BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance, null, target, arguments, CultureInfo.CurrentCulture);
        }

        private object?[] Arguments(char close)
        {
            var arguments = new List<object?>();
            this.SkipSpaces();
            if (this.Take(close))
            {
                return arguments.ToArray();
            }

            do
            {
                arguments.Add(this.Expression());
                this.SkipSpaces();
            }
            while (this.Take(','));

            return this.Take(close) ? arguments.ToArray() : throw this.Error($"'{close}' expected");
        }

        private string StringLiteral()
        {
            var value = new StringBuilder();
            this.position++;
            while (this.position < text.Length && text[this.position] is not ('"' or '\u201c' or '\u201d'))
            {
                if (text[this.position] == '\\' && this.position + 1 < text.Length)
                {
                    this.position++;
                }

                value.Append(text[this.position++]);
            }

            return this.Take(text.ElementAtOrDefault(this.position)) ? value.ToString() : throw this.Error("Unterminated string");
        }

        private object Number()
        {
            var start = this.position++;
            while (this.position < text.Length && (char.IsDigit(text[this.position]) || text[this.position] == '.'))
            {
                this.position++;
            }

            var literal = text[start..this.position];
            if (int.TryParse(literal, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var integer))
            {
                return integer;
            }

            if (long.TryParse(literal, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var longInteger))
            {
                return longInteger;
            }

            return double.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out var real)
                ? real
                : throw this.Error($"Bad number '{literal}'");
        }

        private string Identifier()
        {
            this.SkipSpaces();
            var start = this.position;
            while (this.position < text.Length && (char.IsLetterOrDigit(text[this.position]) || text[this.position] == '_'))
            {
                this.position++;
            }

            return this.position > start ? text[start..this.position] : throw this.Error("Name expected");
        }

        private bool Take(char c)
        {
            if (this.position < text.Length && text[this.position] == c && c != '\0')
            {
                this.position++;
                return true;
            }

            return false;
        }

        private void SkipSpaces()
        {
            while (this.position < text.Length && char.IsWhiteSpace(text[this.position]))
            {
                this.position++;
            }
        }

        private InvalidOperationException Error(string message)
        {
            return new InvalidOperationException($"{message} at position {this.position} of '{text}'.");
        }
    }
}
