using System.Collections.Generic;
using Nemerle.Builtins;
using Nemerle.Collections;

namespace NorveVia.Platform.Localization.Build.Core
{
    /// <summary>
    /// Reads the text of an lt-document into items, one a line: a key "name = operand + ...", or a
    /// comment or blank line. Spaces and tabs may stand between tokens; ";" outside a literal starts
    /// a comment that runs to the end of the line.
    /// </summary>
    public sealed class Parser
    {
        private string _text;
        private int _pos;
        private int _lineStart;
        private int _maxRollbackPos;
        private string _expected;

        /// <summary>
        /// Field0 is the text's length when all of it parsed, else -1; Field1 holds the items read.
        /// </summary>
        public Tuple<int, List<Item>> TryParse(string text)
        {
            _text = text;
            _pos = 0;
            var items = new List<Item>();
            try
            {
                while (_pos < _text.Length)
                {
                    items.Add(ParseLine());
                }
            }
            catch (ParseFailure)
            {
                return new Tuple<int, List<Item>>(-1, items);
            }
            _maxRollbackPos = _text.Length;
            _expected = string.Empty;
            return new Tuple<int, List<Item>>(_text.Length, items);
        }

        /// <summary>
        /// Field0 is the furthest position reached, which is the text's length exactly when all of
        /// it parsed; Field1 names what was expected there.
        /// </summary>
        public Tuple<int, string> GetMaxRollbackPosAndNames()
        {
            return new Tuple<int, string>(_maxRollbackPos, _expected);
        }

        private Item ParseLine()
        {
            _lineStart = _pos;
            SkipSpaces();
            if (!IsNameStart(Current))
            {
                SkipComment();
                ParseLineBreak();
                return new Item.Line(_text.Substring(_lineStart, _pos - _lineStart));
            }

            var name = ParseName();
            SkipSpaces();
            Expect('=', "'='");
            SkipSpaces();
            var operands = new List<Operand> { ParseOperand() };
            var commentStart = _pos;
            SkipSpaces();
            while (TrySkip('+'))
            {
                SkipSpaces();
                operands.Add(ParseOperand());
                commentStart = _pos;
                SkipSpaces();
            }
            SkipComment();
            var comment = _text.Substring(commentStart, _pos - commentStart);
            ParseLineBreak();
            return new Item.KeyValue(name, NList.FromArray(operands.ToArray()), comment);
        }

        private Operand ParseOperand()
        {
            switch (Current)
            {
                case '\'':
                    return new Operand.Literal(ParseLiteral());
                case '$':
                    _pos++;
                    return new Operand.Parameter(ParseName());
                case '{':
                    return ParsePluralForm();
                default:
                    return new Operand.Reference(ParseName());
            }
        }

        private Operand ParsePluralForm()
        {
            Expect('{', "'{'");
            SkipSpaces();
            Expect('$', "'$'");
            var parameterName = ParseName();
            SkipSpaces();
            Expect(':', "':'");
            var forms = new List<string>();
            do
            {
                SkipSpaces();
                forms.Add(ParseLiteral());
                SkipSpaces();
            }
            while (TrySkip(','));
            Expect('}', "'}'");
            return new Operand.PluralForm(parameterName, NList.FromArray(forms.ToArray()));
        }

        /// <summary>
        /// Returns the literal's source text with its quotes; a backslash escapes the next character.
        /// </summary>
        private string ParseLiteral()
        {
            var start = _pos;
            Expect('\'', "literal");
            while (!TrySkip('\''))
            {
                if (Current == '\\')
                {
                    _pos++;
                }
                if (IsLineEnd)
                {
                    Fail("closing quote");
                }
                _pos++;
            }
            return _text.Substring(start, _pos - start);
        }

        private string ParseName()
        {
            if (!IsNameStart(Current))
            {
                Fail("name");
            }
            var start = _pos;
            while (IsNameStart(Current) || char.IsDigit(Current) || Current == '.')
            {
                _pos++;
            }
            return _text.Substring(start, _pos - start);
        }

        private void ParseLineBreak()
        {
            TrySkip('\r');
            if (!TrySkip('\n') && _pos < _text.Length)
            {
                Fail("end of line");
            }
        }

        private void SkipSpaces()
        {
            while (TrySkip(' ') || TrySkip('\t'))
            {
            }
        }

        private void SkipComment()
        {
            if (Current == ';')
            {
                while (!IsLineEnd)
                {
                    _pos++;
                }
            }
        }

        private void Expect(char expectedChar, string expected)
        {
            if (!TrySkip(expectedChar))
            {
                Fail(expected);
            }
        }

        private bool TrySkip(char expectedChar)
        {
            if (_pos < _text.Length && _text[_pos] == expectedChar)
            {
                _pos++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A failure at the end of the text is reported at the start of its line, so that the
        /// position reached equals the text's length only when all of it parsed.
        /// </summary>
        private void Fail(string expected)
        {
            _maxRollbackPos = _pos < _text.Length ? _pos : _lineStart;
            _expected = expected;
            throw new ParseFailure();
        }

        private char Current
        {
            get { return _pos < _text.Length ? _text[_pos] : '\0'; }
        }

        private bool IsLineEnd
        {
            get { return _pos >= _text.Length || Current == '\n' || Current == '\r'; }
        }

        private static bool IsNameStart(char c)
        {
            return char.IsLetter(c) || c == '_';
        }

        private sealed class ParseFailure : System.Exception
        {
        }
    }
}
