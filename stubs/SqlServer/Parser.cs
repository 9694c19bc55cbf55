using System.Text;

namespace SqlServerStandIn;

public enum Kind { Word, Quoted, String, Number, Variable, Symbol }

public sealed class Token
{
    public Kind Kind { get; }
    /// <summary>
    /// The word, the name inside [] or "", the string's value, the variable with its @.
    /// </summary>
    public string Text { get; }
    public string Upper { get; }
    public int Position { get; }

    public Token(Kind kind, string text, int position)
    {
        Kind = kind;
        Text = text;
        Upper = kind == Kind.String ? null : text.ToUpperInvariant();
        Position = position;
    }

    public bool Is(string symbol) => Kind == Kind.Symbol && Text == symbol;
}

public abstract class Statement { }

public sealed class Simple : Statement { public List<Token> Tokens { get; init; } }

public sealed class Block : Statement { public List<Statement> Body { get; init; } }

public sealed class IfStatement : Statement
{
    public List<Token> Condition { get; init; }
    public Statement Then { get; init; }
    public Statement Else { get; init; }
}

public sealed class CreateProcedure : Statement
{
    public string Name { get; init; }
    public string Source { get; init; }
}

public sealed class Procedure
{
    public List<(string Name, List<Token> Default)> Parameters { get; } = new List<(string, List<Token>)>();
    public List<Statement> Body { get; set; }
}

/// <summary>
/// Splits T-SQL into tokens and statements. T-SQL needs no semicolons, so a statement ends where
/// the next one's first keyword stands outside parentheses and CASE.
/// </summary>
public sealed class Parser
{
    private readonly string _Source;
    private readonly List<Token> _Tokens;
    private int _At;

    public Parser(string source)
    {
        _Source = source;
        _Tokens = Lex(source);
    }

    public List<Statement> ParseAll()
    {
        var statements = new List<Statement>();
        while (Skip())
        {
            statements.Add(ParseStatement());
        }

        return statements;
    }

    /// <summary>
    /// CREATE PROC[EDURE] name [(] @p type [= default] [OUTPUT], ... [)] AS body.
    /// </summary>
    public Procedure ParseProcedure()
    {
        var procedure = new Procedure();
        _At = 2;
        while (_At < _Tokens.Count && _Tokens[_At].Upper != "AS" && _Tokens[_At].Kind != Kind.Variable)
        {
            _At++;
        }

        while (_At < _Tokens.Count && _Tokens[_At].Upper != "AS")
        {
            var name = _Tokens[_At++].Text;
            List<Token> defaultValue = null;
            var depth = 0;
            while (_At < _Tokens.Count && !(depth == 0 && (_Tokens[_At].Is(",") || _Tokens[_At].Upper == "AS" || _Tokens[_At].Kind == Kind.Variable)))
            {
                depth += _Tokens[_At].Is("(") ? 1 : _Tokens[_At].Is(")") ? -1 : 0;
                if (depth == 0 && _Tokens[_At].Is("="))
                {
                    defaultValue = new List<Token>();
                }
                else if (defaultValue != null && _Tokens[_At].Upper is not ("OUTPUT" or "OUT") && !_Tokens[_At].Is(")"))
                {
                    defaultValue.Add(_Tokens[_At]);
                }

                _At++;
            }

            procedure.Parameters.Add((name, defaultValue));
            if (_At < _Tokens.Count && _Tokens[_At].Is(","))
            {
                _At++;
            }
        }

        _At++;
        procedure.Body = ParseAll();
        return procedure;
    }

    private bool Skip()
    {
        while (_At < _Tokens.Count && _Tokens[_At].Is(";"))
        {
            _At++;
        }

        return _At < _Tokens.Count;
    }

    private Statement ParseStatement()
    {
        var first = _Tokens[_At];
        if (first.Upper == "BEGIN" && !(_At + 1 < _Tokens.Count && _Tokens[_At + 1].Upper is "TRAN" or "TRANSACTION"))
        {
            _At++;
            var body = new List<Statement>();
            while (Skip() && _Tokens[_At].Upper != "END")
            {
                body.Add(ParseStatement());
            }

            _At++;
            return new Block { Body = body };
        }

        if (first.Upper == "IF")
        {
            _At++;
            var condition = Read(null);
            var then = ParseStatement();
            var next = _At;
            while (next < _Tokens.Count && _Tokens[next].Is(";"))
            {
                next++;
            }

            Statement otherwise = null;
            if (next < _Tokens.Count && _Tokens[next].Upper == "ELSE")
            {
                _At = next + 1;
                Skip();
                otherwise = ParseStatement();
            }

            return new IfStatement { Condition = condition, Then = then, Else = otherwise };
        }

        if (first.Upper == "CREATE" && _At + 1 < _Tokens.Count && _Tokens[_At + 1].Upper is "PROC" or "PROCEDURE")
        {
            var name = _Tokens[_At + 2].Text;
            if (_At + 4 < _Tokens.Count && _Tokens[_At + 3].Is("."))
            {
                name = _Tokens[_At + 4].Text;
            }

            var source = _Source.Substring(first.Position);
            _At = _Tokens.Count;
            return new CreateProcedure { Name = name, Source = source };
        }

        _At++;
        var tokens = new List<Token> { first };
        tokens.AddRange(Read(first.Upper));
        return new Simple { Tokens = tokens };
    }

    /// <summary>
    /// The tokens up to the next statement (first: the current statement's keyword, or null for
    /// an IF's condition).
    /// </summary>
    private List<Token> Read(string first)
    {
        var tokens = new List<Token>();
        for (int depth = 0, cases = 0; _At < _Tokens.Count; _At++)
        {
            var token = _Tokens[_At];
            depth += token.Is("(") ? 1 : token.Is(")") ? -1 : 0;
            if (depth == 0 && cases == 0 && (token.Is(";") || Engine.StartsStatement(token, first)))
            {
                break;
            }

            cases += token.Upper == "CASE" ? 1 : token.Upper == "END" && cases > 0 ? -1 : 0;
            tokens.Add(token);
        }

        return tokens;
    }

    private static List<Token> Lex(string s)
    {
        var tokens = new List<Token>();
        var i = 0;
        while (i < s.Length)
        {
            var c = s[i];
            var start = i;
            if (char.IsWhiteSpace(c))
            {
                i++;
            }
            else if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
            {
                while (i < s.Length && s[i] != '\n') i++;
            }
            else if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
            {
                var end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? s.Length : end + 2;
            }
            else if (c == '[' || c == '"')
            {
                var close = c == '[' ? ']' : '"';
                var text = new StringBuilder();
                for (i++; i < s.Length; i++)
                {
                    if (s[i] == close && i + 1 < s.Length && s[i + 1] == close) { text.Append(close); i++; }
                    else if (s[i] == close) break;
                    else text.Append(s[i]);
                }

                i++;
                tokens.Add(new Token(Kind.Quoted, text.ToString(), start));
            }
            else if (c == '\'' || (c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\'')
            {
                var text = new StringBuilder();
                for (i += c == '\'' ? 1 : 2; i < s.Length; i++)
                {
                    if (s[i] == '\'' && i + 1 < s.Length && s[i + 1] == '\'') { text.Append('\''); i++; }
                    else if (s[i] == '\'') break;
                    else text.Append(s[i]);
                }

                i++;
                tokens.Add(new Token(Kind.String, text.ToString(), start));
            }
            else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
            {
                i++;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '@' or '#' or '$')) i++;
                tokens.Add(new Token(c == '@' ? Kind.Variable : Kind.Word, s.Substring(start, i - start), start));
            }
            else if (char.IsDigit(c))
            {
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                // A literal such as 1E5 or 0x1F stops at its first letter here, and the rest
                // becomes a separate word token, unlike SQL Server, which reads the whole of it as
                // one float or binary literal.
                tokens.Add(new Token(Kind.Number, s.Substring(start, i - start), start));
            }
            else
            {
                var two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                // Compound assignment operators such as += and -= come out as two one-character
                // symbols here, unlike SQL Server, which reads each as a single operator.
                var symbol = two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" ? two : c.ToString();
                i += symbol.Length;
                tokens.Add(new Token(Kind.Symbol, symbol, start));
            }
        }

        return tokens;
    }
}
