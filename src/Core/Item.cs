using System;
using Nemerle.Core;

namespace NorveVia.Platform.Localization.Build.Core
{
    /// <summary>
    /// A line of an lt-document. Items joined with no separator give the document's text.
    /// </summary>
    public abstract class Item
    {
        /// <summary>
        /// A key line, rendered as "name = " + its operands joined by " + ", its comment and a line
        /// break.
        /// </summary>
        public sealed class KeyValue : Item
        {
            public KeyValue(string name, list<Operand> expression, string comment)
            {
                Name = name;
                Expression = expression;
                Comment = comment;
            }

            public string Name { get; private set; }

            public list<Operand> Expression { get; private set; }

            /// <summary>
            /// What follows the last operand on its line: spaces and a "; comment", if any.
            /// </summary>
            public string Comment { get; private set; }

            public override string ToString()
            {
                return Name + " = " + string.Join(" + ", Expression) + Comment + Environment.NewLine;
            }
        }

        /// <summary>
        /// A comment or blank line, kept as it was read with its line break.
        /// </summary>
        public sealed class Line : Item
        {
            public Line(string text)
            {
                Text = text;
            }

            public string Text { get; private set; }

            public override string ToString()
            {
                return Text;
            }
        }
    }
}
