// Stand-in for the parts of the localization engine NorveVia.Platform.Localization.Core that the
// tasks use: its operand model and DictionaryBuilder, which reads .lt text into key -> operands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Nemerle.Core;
using NorveVia.Platform.Localization.Core.Model;

namespace NorveVia.Platform.Localization.Core.Model
{
    public abstract class Operand
    {
        /// <summary>
        /// A literal; ToString gives its text without quotes or escapes.
        /// </summary>
        public sealed class Text : Operand
        {
            public Text(string value)
            {
                Value = value;
            }

            public string Value { get; }

            public override string ToString() => Value;
        }

        public sealed class Param : Operand
        {
            public Param(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public override string ToString() => "$" + Name;
        }

        public sealed class Plural : Operand
        {
            public Plural(string paramName, IEnumerable<string> forms)
            {
                ParamName = paramName;
                Forms = forms.ToArray();
            }

            public string ParamName { get; }

            public IReadOnlyList<string> Forms { get; }

            public override string ToString() => "{$" + ParamName + ": " + string.Join(", ", Forms) + "}";
        }
    }
}

namespace NorveVia.Platform.Localization.Core.Pipeline
{
    /// <summary>
    /// Builds a scope into its keys' operands. A reference is replaced by the operands of the key it
    /// names, in the same scope first, then in the common scope. A syntax error, a repeated name or
    /// a reference to no key throws a FormatException. The culture is taken as given.
    /// </summary>
    public static class DictionaryBuilder
    {
        private const string NamePattern = @"[\p{L}_][\p{L}\p{Nd}_.]*";
        private const string LiteralPattern = @"'(?:\\.|[^'\\\r\n])*'";
        private const string OperandPattern = @"(?<op>" + LiteralPattern + @"|\$" + NamePattern + @"|\{[ \t]*\$" + NamePattern + @"[ \t]*:[ \t]*" + LiteralPattern + @"(?:[ \t]*,[ \t]*" + LiteralPattern + @")*[ \t]*\}|" + NamePattern + ")";

        private static readonly Regex LineRegex = new Regex(
            @"^[ \t]*(?:(?<name>" + NamePattern + @")[ \t]*=[ \t]*" + OperandPattern + @"(?:[ \t]*\+[ \t]*" + OperandPattern + @")*[ \t]*)?(?:;.*)?$");

        public static Dictionary<string, list<Operand>> BuildCommon(string text, CultureInfo culture)
        {
            return Build(text, new Dictionary<string, list<Operand>>());
        }

        public static Dictionary<string, list<Operand>> BuildScope(string text, Dictionary<string, list<Operand>> commonDictionary, CultureInfo culture)
        {
            return Build(text, commonDictionary);
        }

        private static Dictionary<string, list<Operand>> Build(string text, Dictionary<string, list<Operand>> commonDictionary)
        {
            var sources = new Dictionary<string, string[]>();
            var lines = text.Split('\n');
            for (var index = 0; index < lines.Length; index++)
            {
                var match = LineRegex.Match(lines[index].TrimEnd('\r'));
                if (!match.Success)
                {
                    throw new FormatException($"Syntax error in line {index + 1}: {lines[index].Trim()}");
                }
                var name = match.Groups["name"];
                if (name.Success && !sources.TryAdd(name.Value, match.Groups["op"].Captures.Select(capture => capture.Value).ToArray()))
                {
                    throw new FormatException($"Key '{name.Value}' is defined more than once (line {index + 1}).");
                }
            }

            var result = new Dictionary<string, list<Operand>>();
            foreach (var name in sources.Keys)
            {
                Resolve(name, sources, commonDictionary, result, new HashSet<string>());
            }
            return result;
        }

        private static list<Operand> Resolve(
            string name,
            Dictionary<string, string[]> sources,
            Dictionary<string, list<Operand>> commonDictionary,
            Dictionary<string, list<Operand>> result,
            HashSet<string> resolving)
        {
            if (result.TryGetValue(name, out var resolved))
            {
                return resolved;
            }
            if (!resolving.Add(name))
            {
                throw new FormatException($"Key '{name}' references itself.");
            }

            var operands = new List<Operand>();
            foreach (var source in sources[name])
            {
                switch (source[0])
                {
                    case '\'':
                        operands.Add(new Operand.Text(Unquote(source)));
                        break;
                    case '$':
                        operands.Add(new Operand.Param(source.Substring(1)));
                        break;
                    case '{':
                        operands.Add(new Operand.Plural(
                            Regex.Match(source, @"\$(" + NamePattern + ")").Groups[1].Value,
                            Regex.Matches(source, LiteralPattern).Select(form => Unquote(form.Value))));
                        break;
                    default:
                        if (sources.ContainsKey(source))
                        {
                            operands.AddRange(Resolve(source, sources, commonDictionary, result, resolving));
                        }
                        else if (commonDictionary.TryGetValue(source, out var commonOperands))
                        {
                            operands.AddRange(commonOperands);
                        }
                        else
                        {
                            throw new FormatException($"Key '{name}' references '{source}', which is no key.");
                        }
                        break;
                }
            }
            return result[name] = new list<Operand>(operands);
        }

        private static string Unquote(string literal)
        {
            return Regex.Replace(literal.Substring(1, literal.Length - 2), @"\\(.)", "$1");
        }
    }
}
