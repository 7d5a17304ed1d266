using Nemerle.Core;

namespace NorveVia.Platform.Localization.Build.Core
{
    /// <summary>
    /// An operand of a key's value. ToString gives its source form.
    /// </summary>
    public abstract class Operand
    {
        /// <summary>
        /// Source text rendered as it is; a parsed literal keeps its quotes and escapes.
        /// </summary>
        public sealed class Literal : Operand
        {
            public Literal(string text)
            {
                Text = text;
            }

            public string Text { get; private set; }

            public override string ToString()
            {
                return Text;
            }
        }

        public sealed class Parameter : Operand
        {
            public Parameter(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }

            public override string ToString()
            {
                return "$" + Name;
            }
        }

        /// <summary>
        /// A plural form such as {$count: ' file', ' files'}; its forms are literals' source texts.
        /// </summary>
        public sealed class PluralForm : Operand
        {
            public PluralForm(string parameterName, list<string> forms)
            {
                ParameterName = parameterName;
                Forms = forms;
            }

            public string ParameterName { get; private set; }

            public list<string> Forms { get; private set; }

            public override string ToString()
            {
                return "{$" + ParameterName + ": " + string.Join(", ", Forms) + "}";
            }
        }

        /// <summary>
        /// A reference to another key of the same scope or of the common scope.
        /// </summary>
        public sealed class Reference : Operand
        {
            public Reference(string key)
            {
                Key = key;
            }

            public string Key { get; private set; }

            public override string ToString()
            {
                return Key;
            }
        }
    }
}
