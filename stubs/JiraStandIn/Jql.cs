/*
 * Part of the Jira stand-in (see README.md): reads the JQL that the client sends and tells which
 * stored issues it selects. It knows and, or, not, parentheses, the operators =, !=, ~ and !~, and the
 * fields project, key, issuetype, summary, description, customfield_N and cf[N]; ~ finds the text
 * anywhere in the field's value, where ? stands for one character and * for any number of them.
 * "order by" and what follows it are left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace JiraStandIn
{
    public class JqlException : Exception
    {
        public JqlException(string message) : base(message)
        {
        }
    }

    internal class Jql
    {
        private readonly List<string> _tokens = new List<string>();
        private readonly List<bool> _quoted = new List<bool>();
        private int _pos;

        private Jql(string jql)
        {
            Tokenise(jql ?? string.Empty);
        }

        /// <summary>
        /// reads a query into a test of an issue, given how to read a field's values of an issue
        /// </summary>
        public static Func<StoredIssue, bool> Parse(string jql, Func<StoredIssue, string, IEnumerable<string>> values)
        {
            var parser = new Jql(jql);
            if (parser._tokens.Count == 0)
            {
                return issue => true;
            }
            var test = parser.ParseOr(values);
            if (parser._pos < parser._tokens.Count)
            {
                throw new JqlException(string.Format("Error in the JQL Query: unexpected '{0}'.", parser._tokens[parser._pos]));
            }
            return test;
        }

        private Func<StoredIssue, bool> ParseOr(Func<StoredIssue, string, IEnumerable<string>> values)
        {
            var left = ParseAnd(values);
            while (IsKeyword("or"))
            {
                _pos++;
                var l = left;
                var r = ParseAnd(values);
                left = issue => l(issue) || r(issue);
            }
            return left;
        }

        private Func<StoredIssue, bool> ParseAnd(Func<StoredIssue, string, IEnumerable<string>> values)
        {
            var left = ParseUnary(values);
            while (IsKeyword("and"))
            {
                _pos++;
                var l = left;
                var r = ParseUnary(values);
                left = issue => l(issue) && r(issue);
            }
            return left;
        }

        private Func<StoredIssue, bool> ParseUnary(Func<StoredIssue, string, IEnumerable<string>> values)
        {
            if (IsKeyword("not"))
            {
                _pos++;
                var inner = ParseUnary(values);
                return issue => !inner(issue);
            }
            if (IsSymbol("("))
            {
                _pos++;
                var inner = ParseOr(values);
                Expect(")");
                return inner;
            }
            var field = Next("a field").ToLowerInvariant();
            var match = Regex.Match(field, @"^cf\[(\d+)\]$");
            if (match.Success)
            {
                field = "customfield_" + match.Groups[1].Value;
            }
            var op = Next("an operator");
            var value = Next("a value");
            switch (op)
            {
                case "=":
                    return issue => values(issue, field).Any(v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase));
                case "!=":
                    // An issue with no value in the field passes this test in this stub, whereas
                    // Jira's != never matches an issue whose field is empty; the !~ case below
                    // does exclude such issues.
                    return issue => !values(issue, field).Any(v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase));
                case "~":
                    return issue => values(issue, field).Any(v => Contains(v, value));
                case "!~":
                    return issue => values(issue, field).Any() && !values(issue, field).Any(v => Contains(v, value));
                default:
                    // Operators that Jira accepts, such as in, not in, is, is not, >, <, >= and
                    // <=, reach this branch and raise a JqlException in this stub.
                    throw new JqlException(string.Format("Error in the JQL Query: unknown operator '{0}'.", op));
            }
        }

        /// <summary>
        /// true when the text holds the term, ? standing for one character and * for any number
        /// </summary>
        private static bool Contains(string text, string term)
        {
            var pattern = new StringBuilder();
            foreach (var c in term)
            {
                // Jira's ~ runs a word-based text search with stemming and rejects fields that are
                // not text, while this stub matches the term as a case-insensitive substring
                // pattern against any field's values.
                pattern.Append(c == '?' ? "." : c == '*' ? ".*" : Regex.Escape(c.ToString()));
            }
            return Regex.IsMatch(text ?? string.Empty, pattern.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private bool IsKeyword(string word)
        {
            return _pos < _tokens.Count && !_quoted[_pos] && string.Equals(_tokens[_pos], word, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsSymbol(string symbol)
        {
            return _pos < _tokens.Count && !_quoted[_pos] && _tokens[_pos] == symbol;
        }

        private void Expect(string symbol)
        {
            if (!IsSymbol(symbol))
            {
                throw new JqlException(string.Format("Error in the JQL Query: expected '{0}'.", symbol));
            }
            _pos++;
        }

        private string Next(string what)
        {
            if (_pos >= _tokens.Count)
            {
                throw new JqlException(string.Format("Error in the JQL Query: expected {0}.", what));
            }
            return _tokens[_pos++];
        }

        private void Tokenise(string jql)
        {
            int i = 0;
            while (i < jql.Length)
            {
                char c = jql[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '\'' || c == '"')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (i < jql.Length && jql[i] != c)
                    {
                        if (jql[i] == '\\' && i + 1 < jql.Length)
                        {
                            i++;
                        }
                        sb.Append(jql[i++]);
                    }
                    if (i >= jql.Length)
                    {
                        throw new JqlException("Error in the JQL Query: a quoted value is not closed.");
                    }
                    i++;
                    Add(sb.ToString(), true);
                }
                else if (c == '(' || c == ')' || c == '=' || c == '~')
                {
                    Add(c.ToString(), false);
                    i++;
                }
                else if (c == '!' && i + 1 < jql.Length && (jql[i + 1] == '=' || jql[i + 1] == '~'))
                {
                    Add(jql.Substring(i, 2), false);
                    i += 2;
                }
                else
                {
                    int start = i;
                    while (i < jql.Length && !char.IsWhiteSpace(jql[i]) && "()=~!'\"".IndexOf(jql[i]) < 0)
                    {
                        i++;
                    }
                    if (start == i)
                    {
                        throw new JqlException(string.Format("Error in the JQL Query: unexpected '{0}'.", c));
                    }
                    var word = jql.Substring(start, i - start);
                    if (string.Equals(word, "order", StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                    Add(word, false);
                }
            }
        }

        private void Add(string token, bool quoted)
        {
            _tokens.Add(token);
            _quoted.Add(quoted);
        }
    }
}
