/*
 * Turns formula text into a double using a recursive-descent parser over a small C#-like subset.
 * Evaluate hands the text to a Parser whose single cursor _pos moves forward through ParseSum,
 * ParseProduct, ParseUnary and ParseAtom. That order gives + and - the lowest precedence, then * /
 * %, then prefix signs, then numbers, names, calls and parentheses. A name followed by '('
 * resolves to a fixed set of Math functions, and any other name resolves to the caller's
 * variables. EvaluateArray strips an optional array-creation prefix, splits the braced list at
 * top-level commas and runs Evaluate on each element; parse and lookup errors surface as
 * FormatException with the formula and a 1-based position.
 */
using System.Globalization;

namespace Rennodex.Panel.SvcOps.Helpers
{
    /// <summary>
    /// Вычислитель формул на .NET-подмножестве: арифметика, <c>Math.*</c>, переменные
    /// и табличный <c>double[]</c>.
    /// </summary>
    public static class ExpressionEvaluator
    {
        /// <summary>
        /// A null formula is treated as empty, which throws FormatException because ParseAtom finds
        /// nothing to read. The variables dictionary is consulted only when a bare name that is not
        /// a call appears.
        /// </summary>
        public static double Evaluate(string expression, IReadOnlyDictionary<string, double> variables)
        {
            var parser = new Parser(expression ?? string.Empty, variables);

            return parser.Parse();
        }

        /// <summary>
        /// Табличная функция: <c>new double[] { 0, 2, 13, 0 }</c> либо просто <c>{ 0, 2, 13, 0 }</c>.
        /// </summary>
        /// <returns>Таблица, либо <c>null</c>, если текст не похож на таблицу.</returns>
        public static double[] EvaluateArray(string expression, IReadOnlyDictionary<string, double> variables)
        {
            var text = (expression ?? string.Empty).Trim();

            // Peels the optional prefix in order: new, double, [ and ]. For example, 'new double[]
            // { 1, 2 }' reduces step by step to '{ 1, 2 }', and since each step is optional, 'new
            // { 1 }' also reaches the brace check.
            if (text.StartsWith("new"))
            {
                text = text.Substring(3).TrimStart();

                if (text.StartsWith("double"))
                {
                    text = text.Substring(6).TrimStart();
                }

                if (text.StartsWith("["))
                {
                    text = text.Substring(1).TrimStart();
                }

                if (text.StartsWith("]"))
                {
                    text = text.Substring(1).TrimStart();
                }
            }

            // Text not enclosed in braces after stripping returns null rather than throwing, but a
            // braced list with a bad element still throws from Evaluate.
            if (!text.StartsWith("{") || !text.EndsWith("}"))
            {
                return null;
            }

            var inner = text.Substring(1, text.Length - 2);
            // '{ }' gives an empty array; without this check the single blank part would reach
            // Evaluate and throw.
            if (string.IsNullOrWhiteSpace(inner))
            {
                return Array.Empty<double>();
            }

            // Each part is evaluated separately against the same variables, so '{ 0, Max(1, 2), 13
            // }' gives [0, 2, 13], while an empty part as in '{1,,2}' throws.
            return SplitTopLevel(inner).Select(part => Evaluate(part, variables)).ToArray();
        }

        /// <summary>
        /// Splits only at commas outside parentheses so a call's arguments stay together: 'Max(a,
        /// b), 3' yields 'Max(a, b)' and ' 3'. Parts keep their spaces, and at least one part is
        /// always yielded, so a trailing comma gives an empty last part.
        /// </summary>
        private static IEnumerable<string> SplitTopLevel(string text)
        {
            var depth = 0;
            var start = 0;

            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '(') depth++;
                else if (text[i] == ')') depth--;
                else if (text[i] == ',' && depth == 0)
                {
                    yield return text.Substring(start, i - start);
                    start = i + 1;
                }
            }

            yield return text.Substring(start);
        }

        /// <summary>
        /// The cursor is never reset, so Evaluate creates a fresh instance for each formula.
        /// </summary>
        private class Parser
        {
            private readonly string _text;
            private readonly IReadOnlyDictionary<string, double> _variables;
            private int _pos;

            public Parser(string text, IReadOnlyDictionary<string, double> variables)
            {
                _text = text;
                _variables = variables;
            }

            public double Parse()
            {
                var value = ParseSum();
                SkipSpaces();

                // Anything left after the top-level sum is an error: '2 3' stops at '3', and '1)'
                // stops at the unmatched ')'.
                if (_pos < _text.Length)
                {
                    throw Error($"лишний символ «{_text[_pos]}»");
                }

                return value;
            }

            // Сначала сложение и вычитание, затем умножение и деление.
            private double ParseSum()
            {
                // Left-associative: each pass folds the next product into the running value, so '8
                // - 3 - 2' is (8 - 3) - 2 = 3. '2 + 3 * 4' gives 14 because ParseProduct consumes
                // '3 * 4' first.
                var value = ParseProduct();

                while (true)
                {
                    if (Accept('+'))
                    {
                        value += ParseProduct();
                        continue;
                    }

                    if (Accept('-'))
                    {
                        value -= ParseProduct();
                        continue;
                    }

                    return value;
                }
            }

            private double ParseProduct()
            {
                // Same left fold one level down; division and remainder follow double rules, so '1
                // / 0' gives infinity and '5 % 0' gives NaN instead of throwing.
                var value = ParseUnary();

                while (true)
                {
                    if (Accept('*'))
                    {
                        value *= ParseUnary();
                        continue;
                    }

                    if (Accept('/'))
                    {
                        value /= ParseUnary();
                        continue;
                    }

                    if (Accept('%'))
                    {
                        value %= ParseUnary();
                        continue;
                    }

                    return value;
                }
            }

            private double ParseUnary()
            {
                // Prefix signs recurse and bind tighter than *, / and %, so '--3' is 3, '-2 * 3'
                // is (-2) * 3, and '2 * -3' parses as well.
                if (Accept('-'))
                {
                    return -ParseUnary();
                }

                if (Accept('+'))
                {
                    return ParseUnary();
                }

                return ParseAtom();
            }

            private double ParseAtom()
            {
                // Spaces are skipped first so the end check and the character tests see the real
                // next character.
                SkipSpaces();

                if (_pos >= _text.Length)
                {
                    throw Error("формула обрывается");
                }

                // A parenthesised group restarts at the lowest precedence and must close with ')'.
                if (Accept('('))
                {
                    var value = ParseSum();
                    Expect(')');

                    return value;
                }

                var ch = _text[_pos];
                // A leading '.' is accepted, so '.5' reads as 0.5.
                if (char.IsDigit(ch) || ch == '.')
                {
                    return ParseNumber();
                }

                if (char.IsLetter(ch) || ch == '_')
                {
                    return ParseName();
                }

                throw Error($"неожиданный символ «{ch}»");
            }

            private double ParseNumber()
            {
                var start = _pos;

                // Digits and dots are collected greedily, so '1.2.3' becomes one token that
                // TryParse then rejects.
                while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
                {
                    _pos++;
                }

                // Экспонента: 1E-3. Из-за неё «2.5e-1» читается целым числом.
                if (_pos < _text.Length && (_text[_pos] == 'e' || _text[_pos] == 'E'))
                {
                    // letter remembers where the 'e' sits so the exponent can be abandoned: '3e-'
                    // rewinds to it and leaves the e unread, while '1.5E+2' reads whole as 150.
                    var letter = _pos++;

                    if (_pos < _text.Length && (_text[_pos] == '+' || _text[_pos] == '-'))
                    {
                        _pos++;
                    }

                    if (_pos < _text.Length && char.IsDigit(_text[_pos]))
                    {
                        while (_pos < _text.Length && char.IsDigit(_text[_pos]))
                        {
                            _pos++;
                        }
                    }
                    else
                    {
                        _pos = letter; // «2е» — это 2 и имя, а не число
                    }
                }

                var text = _text.Substring(start, _pos - start);

                // Суффиксы типа «0.5f» / «1d» в формуле не нужны — отбрасываем, чтобы не мешали.
                if (_pos < _text.Length && "dDfFmM".IndexOf(_text[_pos]) >= 0)
                {
                    _pos++;
                }

                // Invariant culture fixes '.' as the decimal separator whatever the machine
                // locale; a lone '.' fails here.
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                {
                    throw Error($"не число «{text}»");
                }

                return value;
            }

            private double ParseName()
            {
                var name = ReadName();

                // 'Math.Sqrt(x)' and 'Sqrt(x)' resolve the same, and a variable named Math still
                // works when no dot follows.
                if (name == "Math" && Accept('.'))
                {
                    name = ReadName();
                }

                SkipSpaces();

                // A following '(' always means a call, so 'Math.Pow' without parentheses looks up
                // a variable named Pow.
                if (Accept('('))
                {
                    return CallFunction(name);
                }

                // Lookup uses the dictionary's own key comparer, so case sensitivity depends on
                // the dictionary the caller passes.
                if (_variables.TryGetValue(name, out var value))
                {
                    return value;
                }

                throw Error($"нет переменной «{name}»");
            }

            private string ReadName()
            {
                SkipSpaces();

                var start = _pos;

                while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
                {
                    _pos++;
                }

                // An empty read, as with 'Math.' at the end or 'Math.(', is an error.
                if (start == _pos)
                {
                    throw Error("ожидалось имя");
                }

                return _text.Substring(start, _pos - start);
            }

            private double CallFunction(string name)
            {
                var args = new List<double>();

                // Entered after '(' has been consumed; '()' gives no arguments, otherwise full
                // expressions are read, separated by commas, until ')'.
                if (!Accept(')'))
                {
                    do
                    {
                        args.Add(ParseSum());
                    }
                    while (Accept(','));

                    Expect(')');
                }

                // Arguments are fetched only by the branch that runs, so 'Pow(2)' throws for the
                // missing second argument while 'Abs(1, 2)' ignores the extra one.
                double Arg(int index)
                {
                    if (index >= args.Count)
                    {
                        throw Error($"у {name} не хватает аргументов");
                    }

                    return args[index];
                }

                // Names match case-sensitively, so 'sqrt' is unknown. Round sends halves away from
                // zero (Round(2.5) = 3, Round(-2.5) = -3), truncates its digits argument to int,
                // and through Math.Round throws ArgumentOutOfRangeException for digits outside
                // 0..15. Log's optional second argument is the base, and Min and Max use only the
                // first two arguments.
                return name switch
                {
                    "Abs"     => Math.Abs(Arg(0)),
                    "Round"   => args.Count > 1 ? Math.Round(Arg(0), (int)Arg(1), MidpointRounding.AwayFromZero) : Math.Round(Arg(0), MidpointRounding.AwayFromZero),
                    "Pow"     => Math.Pow(Arg(0), Arg(1)),
                    "Sqrt"    => Math.Sqrt(Arg(0)),
                    "Min"     => Math.Min(Arg(0), Arg(1)),
                    "Max"     => Math.Max(Arg(0), Arg(1)),
                    "Exp"     => Math.Exp(Arg(0)),
                    "Log"     => args.Count > 1 ? Math.Log(Arg(0), Arg(1)) : Math.Log(Arg(0)),
                    "Log10"   => Math.Log10(Arg(0)),
                    "Floor"   => Math.Floor(Arg(0)),
                    "Ceiling" => Math.Ceiling(Arg(0)),
                    _         => throw Error($"неизвестная функция «{name}»"),
                };
            }

            private void SkipSpaces()
            {
                while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                {
                    _pos++;
                }
            }

            private bool Accept(char c)
            {
                // Whitespace is skipped before the test, so operators and brackets may have spaces
                // around them; the cursor moves only on a match.
                SkipSpaces();

                if (_pos < _text.Length && _text[_pos] == c)
                {
                    _pos++;

                    return true;
                }

                return false;
            }

            private void Expect(char c)
            {
                if (!Accept(c))
                {
                    throw Error($"ожидалась «{c}»");
                }
            }

            /// <summary>
            /// Builds rather than throws, so call sites read 'throw Error(...)'; the position is
            /// _pos + 1 at the moment of failure.
            /// </summary>
            private FormatException Error(string message)
            {
                return new FormatException($"Формула «{_text}»: {message} (позиция {_pos + 1})");
            }
        }
    }
}
