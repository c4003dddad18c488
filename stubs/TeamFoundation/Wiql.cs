// Stand-in for the TFS client and server: the server's reading of a WIQL query.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    /// <summary>
    /// Turns "SELECT ... FROM WorkItems [WHERE ...]" into a test on a work item's field values.
    /// The WHERE clause has [Field] = value and [Field] &lt;&gt; value, AND, OR and parentheses; a
    /// value is a 'quoted' text, a number or an @name from the context, compared as text ignoring
    /// case. The SELECT list is not used: every field is loaded.
    /// </summary>
    internal sealed class Wiql
    {
        private static readonly Regex Token = new Regex(@"\[[^\]]*\]|'(?:[^']|'')*'|@\w+|<>|[=(),]|[^\s\[\]'(),=<>@]+|\S");

        private readonly List<string> _tokens;
        private readonly IDictionary _context;
        private readonly Func<string, bool> _isField;
        private int _pos;

        private Wiql(string text, IDictionary context, Func<string, bool> isField)
        {
            _tokens = Token.Matches(text).Cast<Match>().Select(m => m.Value).ToList();
            _context = context;
            _isField = isField;
        }

        internal static Func<IDictionary<string, object>, bool> Parse(string text, IDictionary context, Func<string, bool> isField)
        {
            var query = new Wiql(text, context, isField);
            query.Expect("SELECT");
            while (!query.Accept("FROM"))
            {
                query.Next();
            }
            // FROM WorkItemLinks fails here with "expected WorkItems", unlike real WIQL, which
            // accepts link queries.
            query.Expect("WorkItems");
            if (query._pos == query._tokens.Count)
            {
                return values => true;
            }
            // An ORDER BY clause is not read, unlike in real WIQL: with no WHERE it fails here as
            // "expected WHERE", and after a WHERE clause it fails at the end check below as
            // "unexpected ORDER".
            query.Expect("WHERE");
            Func<IDictionary<string, object>, bool> where = query.Or();
            if (query._pos != query._tokens.Count)
            {
                throw query.Error("unexpected " + query._tokens[query._pos]);
            }
            return where;
        }

        private Func<IDictionary<string, object>, bool> Or()
        {
            Func<IDictionary<string, object>, bool> left = And();
            while (Accept("OR"))
            {
                Func<IDictionary<string, object>, bool> a = left, b = And();
                left = values => a(values) || b(values);
            }
            return left;
        }

        private Func<IDictionary<string, object>, bool> And()
        {
            Func<IDictionary<string, object>, bool> left = Comparison();
            while (Accept("AND"))
            {
                Func<IDictionary<string, object>, bool> a = left, b = Comparison();
                left = values => a(values) && b(values);
            }
            return left;
        }

        // ( condition ) or [Field] = value or [Field] <> value
        private Func<IDictionary<string, object>, bool> Comparison()
        {
            if (Accept("("))
            {
                Func<IDictionary<string, object>, bool> inner = Or();
                Expect(")");
                return inner;
            }
            string field = Next();
            if (!field.StartsWith("[") || !_isField(field.Substring(1, field.Length - 2)))
            {
                throw Error("unknown field " + field);
            }
            string name = field.Substring(1, field.Length - 2);
            string op = Next();
            // Only = and <> are read here, unlike real WIQL, which also has operators such as <,
            // >, IN, UNDER, EVER and CONTAINS.
            if (op != "=" && op != "<>")
            {
                throw Error("unsupported operator " + op);
            }
            string expected = Value();
            bool equal = op == "=";
            return values =>
            {
                object actual;
                values.TryGetValue(name, out actual);
                return string.Equals(Text(actual), expected, StringComparison.OrdinalIgnoreCase) == equal;
            };
        }

        private string Value()
        {
            string token = Next();
            if (token.StartsWith("'"))
            {
                return token.Substring(1, token.Length - 2).Replace("''", "'");
            }
            if (token.StartsWith("@"))
            {
                string name = token.Substring(1);
                if (_context == null || !_context.Contains(name))
                {
                    throw Error("no value for " + token);
                }
                return Text(_context[name]);
            }
            double number;
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return token;
            }
            throw Error("bad value " + token);
        }

        private static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }

        private string Next()
        {
            if (_pos == _tokens.Count)
            {
                throw Error("unexpected end");
            }
            return _tokens[_pos++];
        }

        private bool Accept(string word)
        {
            if (_pos < _tokens.Count && string.Equals(_tokens[_pos], word, StringComparison.OrdinalIgnoreCase))
            {
                _pos++;
                return true;
            }
            return false;
        }

        private void Expect(string word)
        {
            if (!Accept(word))
            {
                throw Error("expected " + word);
            }
        }

        private Exception Error(string problem)
        {
            return new ArgumentException("The query is not valid WIQL: " + problem + ".");
        }
    }
}
