// Stand-in for Microsoft SQL Server used by the tests and the example: it speaks TDS and hands the
// work on to PostgreSQL. This file: T-SQL tokenizer, statement splitter and the rewriting of the
// T-SQL the callers send into PostgreSQL SQL.
using System.Text;
using NpgsqlTypes;

namespace SqlServerStandIn;

/// <summary>
/// Turns T-SQL text into PostgreSQL SQL in three steps. Lexer cuts the text into tokens, noting
/// whether each one began a line, and splits them into batches at GO lines. Parser groups a batch
/// into statements, IF nodes and BEGIN...END blocks, deciding where a statement ends from keywords
/// at parenthesis depth zero. Rw emits one statement's tokens as PostgreSQL text, either inlining
/// variables as SQL text or collecting them in Used and writing $1, $2 and so on in order of first
/// use.
/// </summary>
public enum TK { Id, QId, Str, Num, Hex, Var, Op }

public sealed class Tok
{
  public TK K; public string T; public int Pos; public bool Nl;
  string u; public string U => u ??= T.ToUpperInvariant();
  public bool Is(string s) => K == TK.Id && U == s;
  public bool IsOp(string s) => K == TK.Op && T == s;
  public bool IsName => K == TK.Id || K == TK.QId;
  public override string ToString() => T;
}

/// <summary>A variable or parameter: either raw SQL text or a value bound as a PostgreSQL parameter.</summary>
public sealed class Var
{
  public string Text; public object Value; public NpgsqlDbType Type; public string SqlType;
}

public abstract class Node { }
public sealed class Stmt : Node { public List<Tok> T; }
public sealed class IfNode : Node { public List<Tok> Cond; public Node Then, Else; }
public sealed class Block : Node { public List<Node> Body = new(); }

public static class Lexer
{
  public static List<Tok> Lex(string s)
  {
    var r = new List<Tok>();
    int i = 0, n = s.Length; bool nl = true;
    while (i < n)
    {
      char c = s[i];
      if (c == '\n') { nl = true; i++; continue; }
      if (char.IsWhiteSpace(c)) { i++; continue; }
      if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
      if (c == '/' && i + 1 < n && s[i + 1] == '*')
      {
        int d = 0;
        do
        {
          if (i + 1 < n && s[i] == '/' && s[i + 1] == '*') { d++; i += 2; }
          else if (i + 1 < n && s[i] == '*' && s[i + 1] == '/') { d--; i += 2; }
          else i++;
        } while (d > 0 && i < n);
        continue;
      }
      int st = i; TK k; string t;
      if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
      {
        if (c != '\'') i++;
        i++; var sb = new StringBuilder();
        while (i < n) { if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; } sb.Append(s[i++]); }
        k = TK.Str; t = sb.ToString();
      }
      else if (c == '[' || c == '"')
      {
        char e = c == '[' ? ']' : '"'; i++; var sb = new StringBuilder();
        while (i < n) { if (s[i] == e) { if (i + 1 < n && s[i + 1] == e) { sb.Append(e); i += 2; continue; } i++; break; } sb.Append(s[i++]); }
        k = TK.QId; t = sb.ToString();
      }
      else if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
      {
        i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++;
        k = TK.Hex; t = s.Substring(st + 2, i - st - 2);
      }
      else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
      {
        while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
        if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '-' || s[i + 1] == '+') && i + 2 < n && char.IsDigit(s[i + 2]))))
        { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
        k = TK.Num; t = s.Substring(st, i - st);
      }
      else if (c == '@' || c == '#' || char.IsLetter(c) || c == '_')
      {
        i++; while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
        t = s.Substring(st, i - st); k = c == '@' ? TK.Var : TK.Id;
      }
      else
      {
        string two = i + 1 < n ? s.Substring(i, 2) : "";
        if (two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "||" or "::") { t = two; i += 2; } else { t = c.ToString(); i++; }
        k = TK.Op;
      }
      r.Add(new Tok { K = k, T = t, Pos = st, Nl = nl }); nl = false;
    }
    return r;
  }

  /// <summary>Splits on GO lines.</summary>
  public static List<List<Tok>> Batches(List<Tok> t)
  {
    var r = new List<List<Tok>> { new() };
    for (int i = 0; i < t.Count; i++)
    {
      // A repeat count after GO is skipped and the batch kept once, whereas sqlcmd and SQL Server
      // Management Studio run the batch that many times.
      if (t[i].Is("GO") && t[i].Nl && (i + 1 == t.Count || t[i + 1].Nl || t[i + 1].K == TK.Num)) { if (i + 1 < t.Count && t[i + 1].K == TK.Num) i++; r.Add(new()); }
      else r[^1].Add(t[i]);
    }
    r.RemoveAll(b => b.Count == 0);
    return r;
  }
}

public static class Parser
{
  static readonly HashSet<string> StmtKw = new() { "SELECT", "INSERT", "UPDATE", "DELETE", "MERGE", "CREATE", "ALTER", "DROP", "DECLARE", "SET", "IF", "WHILE", "BEGIN", "EXEC", "EXECUTE", "PRINT", "RETURN", "TRUNCATE", "USE", "COMMIT", "ROLLBACK", "SAVE", "GRANT", "DENY", "REVOKE", "RAISERROR", "THROW", "DBCC", "CHECKPOINT" };
  static readonly HashSet<string> ObjKw = new() { "TABLE", "VIEW", "PROCEDURE", "PROC", "FUNCTION", "INDEX", "DATABASE", "TRIGGER", "TYPE", "SCHEMA", "STATISTICS" };

  public static int Match(List<Tok> t, int i)
  {
    int d = 0;
    for (int j = i; j < t.Count; j++)
    {
      if (t[j].IsOp("(")) d++;
      else if (t[j].IsOp(")") && --d == 0) return j;
    }
    return t.Count - 1;
  }

  public static List<Node> Parse(List<Tok> t)
  {
    var r = new List<Node>(); int i = 0;
    while (i < t.Count) { if (t[i].IsOp(";")) { i++; continue; } r.Add(One(t, ref i)); }
    return r;
  }

  static bool IsRoutine(List<Tok> t, int i)
  {
    if (!(t[i].Is("CREATE") || t[i].Is("ALTER"))) return false;
    int j = i + 1;
    if (j + 1 < t.Count && t[j].Is("OR") && t[j + 1].Is("ALTER")) j += 2;
    return j < t.Count && (t[j].Is("PROC") || t[j].Is("PROCEDURE") || t[j].Is("FUNCTION") || t[j].Is("VIEW") || t[j].Is("TRIGGER"));
  }

  static Node One(List<Tok> t, ref int i)
  {
    var f = t[i];
    if (f.Is("IF"))
    {
      i++; int s = i, d = 0;
      while (i < t.Count)
      {
        if (t[i].IsOp("(")) d++; else if (t[i].IsOp(")")) d--;
        else if (d == 0 && t[i].K == TK.Id && StmtKw.Contains(t[i].U) && i > s) break;
        i++;
      }
      var n = new IfNode { Cond = t.GetRange(s, i - s) };
      n.Then = One(t, ref i);
      while (i < t.Count && t[i].IsOp(";")) i++;
      if (i < t.Count && t[i].Is("ELSE")) { i++; n.Else = One(t, ref i); }
      return n;
    }
    if (f.Is("BEGIN") && i + 1 < t.Count && !(t[i + 1].Is("TRAN") || t[i + 1].Is("TRANSACTION") || t[i + 1].Is("DISTRIBUTED")))
    {
      i++;
      var b = new Block();
      Body(t, ref i, b.Body);
      return b;
    }
    int st = i;
    if (IsRoutine(t, i)) { i = t.Count; return new Stmt { T = t.GetRange(st, i - st) }; }
    i++;
    int depth = 0, cased = 0; bool values = false, selected = false;
    for (; i < t.Count; i++)
    {
      var c = t[i]; var p = t[i - 1];
      if (c.IsOp("(")) { depth++; continue; }
      if (c.IsOp(")")) { depth--; continue; }
      if (depth > 0) continue;
      if (c.IsOp(";")) break;
      if (c.K != TK.Id) continue;
      var u = c.U;
      if (u == "CASE") { cased++; continue; }
      if (u == "END") { if (cased > 0) { cased--; continue; } break; }
      if (u == "ELSE") { if (cased > 0) continue; break; }
      if (u == "VALUES") values = true;
      if (!StmtKw.Contains(u)) continue;
      string pu = p.K == TK.Id || p.K == TK.Op ? p.U : "";
      string fu = f.U;
      bool split = true;
      switch (u)
      {
        case "SELECT":
          if (pu is "UNION" or "ALL" or "EXCEPT" or "INTERSECT" or "AS" or "FOR" or "(") split = false;
          else if (fu == "INSERT" && !values && !selected) split = false;
          else if (fu == "WITH" && pu == ")" && !selected) split = false;
          selected = true; break;
        case "INSERT": case "UPDATE": case "DELETE": case "MERGE":
          if (pu is "ON" or "FOR" or "AFTER" or "OF" or "," or "INSTEAD" or "GRANT" or "DENY" or "REVOKE") split = false;
          else if (fu == "WITH" && pu == ")") split = false;
          break;
        case "SET":
          if (fu is "UPDATE" or "ALTER" or "CREATE" or "MERGE" || pu is "DELETE" or "UPDATE") split = false; break;
        case "ALTER":
          split = i + 1 < t.Count && ObjKw.Contains(t[i + 1].U); break;
        case "DROP":
          split = fu != "ALTER" && i + 1 < t.Count && ObjKw.Contains(t[i + 1].U); break;
        case "IF":
          if (ObjKw.Contains(pu) || (i + 1 < t.Count && t[i + 1].Is("EXISTS") && i - st <= 3)) split = false; break;
        case "CREATE": if (fu is "GRANT" or "DENY") split = false; break;
        case "EXEC": case "EXECUTE": if (fu == "INSERT" && !values) split = false; break;
        case "BEGIN": case "RETURN": case "USE": case "PRINT": break;
      }
      if (fu is "GRANT" or "DENY" or "REVOKE") split = false;
      if (split) break;
    }
    var r = new Stmt { T = t.GetRange(st, i - st) };
    if (i < t.Count && t[i].IsOp(";")) i++;
    return r;
  }

  static void Body(List<Tok> t, ref int i, List<Node> into)
  {
    while (i < t.Count)
    {
      if (t[i].IsOp(";")) { i++; continue; }
      if (t[i].Is("END")) { i++; return; }
      into.Add(One(t, ref i));
    }
  }
}

/// <summary>Turns a T-SQL statement (token range) into PostgreSQL SQL.</summary>
public sealed class Rw
{
  public readonly List<Tok> T;
  public Func<string, Var> Lookup;
  public List<Var> Used = new();
  public long RowCount; public int TranCount;
  public string Returning;

  public Rw(List<Tok> t, Func<string, Var> lookup) { T = t; Lookup = lookup; }

  static readonly HashSet<string> NotAlias = new() { "WHERE", "ON", "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER", "APPLY", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", "WITH", "OPTION", "SELECT", "FROM", "AS", "SET", "VALUES", "INTO", "WHEN", "THEN", "ELSE", "END", "AND", "OR", "NOT", "OFFSET", "FETCH", "FOR", "OUTPUT", "PIVOT", "UNPIVOT", "USING" };
  static readonly HashSet<string> Hints = new() { "NOLOCK", "ROWLOCK", "UPDLOCK", "READPAST", "HOLDLOCK", "READUNCOMMITTED", "READCOMMITTED", "TABLOCK", "TABLOCKX", "PAGLOCK", "XLOCK", "NOWAIT", "SERIALIZABLE", "INDEX", "FORCESEEK", "REPEATABLEREAD", "SNAPSHOT" };
  static readonly HashSet<string> PgReserved = new() { "array", "both", "leading", "trailing", "placing", "returning", "symmetric", "variadic", "analyse", "analyze", "do", "lateral", "window", "verbose", "limit" };

  public static string Name(string s) => "\"" + s.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
  public static string Lit(string s) => "'" + s.Replace("'", "''") + "'";

  public static string Date(string part) => part.ToLowerInvariant() switch
  {
    "year" or "yy" or "yyyy" => "year", "quarter" or "qq" or "q" => "quarter", "month" or "mm" or "m" => "month",
    "dayofyear" or "dy" or "y" => "doy", "day" or "dd" or "d" => "day", "week" or "wk" or "ww" => "week",
    "weekday" or "dw" or "w" => "dow", "hour" or "hh" => "hour", "minute" or "mi" or "n" => "minute",
    "second" or "ss" or "s" => "second", "millisecond" or "ms" => "millisecond", "microsecond" or "mcs" => "microsecond",
    "iso_week" or "isowk" or "isoww" => "week", var p => p
  };

  /// <summary>Maps a T-SQL data type starting at t[i]; i ends after it.</summary>
  public static string Type(List<Tok> t, ref int i, bool param = false)
  {
    var name = t[i].T.ToUpperInvariant(); i++;
    if (name == "DOUBLE" && i < t.Count && t[i].Is("PRECISION")) { i++; name = "FLOAT"; }
    if (name is "NATIONAL" or "CHARACTER") { while (i < t.Count && (t[i].Is("CHAR") || t[i].Is("CHARACTER") || t[i].Is("VARYING"))) i++; name = "NVARCHAR"; }
    var args = new List<string>();
    if (i < t.Count && t[i].IsOp("("))
    {
      int j = Parser.Match(t, i);
      for (int k = i + 1; k < j; k++) if (!t[k].IsOp(",")) args.Add(t[k].T);
      i = j + 1;
    }
    string a0 = args.Count > 0 ? args[0] : null;
    switch (name)
    {
      case "BIT": return "boolean";
      // TINYINT becomes smallint, so values below 0 or above 255 are accepted, unlike in SQL
      // Server.
      case "TINYINT": case "SMALLINT": return param ? "bigint" : "smallint";
      case "INT": case "INTEGER": return param ? "bigint" : "integer";
      case "BIGINT": return "bigint";
      case "DECIMAL": case "NUMERIC": case "DEC": return param ? "numeric" : $"numeric({a0 ?? "18"},{(args.Count > 1 ? args[1] : "0")})";
      case "MONEY": return "numeric(19,4)";
      case "SMALLMONEY": return "numeric(10,4)";
      case "FLOAT": return a0 != null && int.TryParse(a0, out var fp) && fp <= 24 ? "real" : "double precision";
      case "REAL": return "real";
      case "DATETIME": return param ? "timestamp" : "timestamp(3)";
      case "SMALLDATETIME": return param ? "timestamp" : "timestamp(0)";
      case "DATETIME2": return param || a0 == null ? "timestamp" : $"timestamp({Math.Min(6, int.Parse(a0))})";
      case "DATE": return param ? "timestamp" : "date";
      case "TIME": return "time";
      case "DATETIMEOFFSET": return "timestamptz";
      // Every character type becomes citext with its length dropped, so overlong strings are
      // stored whole where SQL Server raises a truncation error.
      case "CHAR": case "NCHAR": case "VARCHAR": case "NVARCHAR": case "TEXT": case "NTEXT": case "SYSNAME": case "XML": case "SQL_VARIANT": return "citext";
      case "UNIQUEIDENTIFIER": return "uuid";
      case "BINARY": case "VARBINARY": case "IMAGE": case "ROWVERSION": case "TIMESTAMP": return "bytea";
      default: return name.ToLowerInvariant();
    }
  }

  public static NpgsqlDbType DbType(string sqlType) => sqlType.Split('(')[0] switch
  {
    "int" => NpgsqlDbType.Integer, "bigint" => NpgsqlDbType.Bigint, "smallint" or "tinyint" => NpgsqlDbType.Smallint,
    "bit" => NpgsqlDbType.Boolean, "float" => NpgsqlDbType.Double, "real" => NpgsqlDbType.Real,
    "decimal" or "money" => NpgsqlDbType.Numeric, "datetime" or "datetime2" => NpgsqlDbType.Timestamp,
    "date" => NpgsqlDbType.Date, "time" => NpgsqlDbType.Time, "datetimeoffset" => NpgsqlDbType.TimestampTz,
    "uniqueidentifier" => NpgsqlDbType.Uuid, "varbinary" => NpgsqlDbType.Bytea, _ => NpgsqlDbType.Unknown
  };

  List<List<int>> Args(int a, int b)
  {
    var r = new List<List<int>>(); int s = a, d = 0;
    for (int i = a; i < b; i++)
    {
      if (T[i].IsOp("(")) d++; else if (T[i].IsOp(")")) d--;
      else if (d == 0 && T[i].IsOp(",")) { r.Add(new() { s, i }); s = i + 1; }
    }
    if (b > s) r.Add(new() { s, b });
    return r;
  }

  string E(List<int> r) => Emit(r[0], r[1]);

  string Conv(string type, string expr, string style)
  {
    bool str = type == "citext";
    string fmt = style switch
    {
      "101" => "MM/DD/YYYY", "102" => "YYYY.MM.DD", "103" => "DD/MM/YYYY", "104" => "DD.MM.YYYY", "105" => "DD-MM-YYYY",
      "108" => "HH24:MI:SS", "112" => "YYYYMMDD", "120" or "20" => "YYYY-MM-DD HH24:MI:SS", "121" or "21" => "YYYY-MM-DD HH24:MI:SS.MS",
      "126" or "127" => "YYYY-MM-DD\"T\"HH24:MI:SS.MS", "23" => "YYYY-MM-DD", _ => null
    };
    // A style not listed above is ignored and gives a plain CAST, whereas SQL Server formats the
    // value by that style.
    if (fmt == null) return $"CAST({expr} AS {type})";
    if (str) return $"CAST(to_char(CAST({expr} AS timestamp), '{fmt}') AS citext)";
    if (type.StartsWith("timestamp") || type == "date") return $"CAST(to_timestamp(CAST({expr} AS text), '{fmt}') AS {type})";
    return $"CAST({expr} AS {type})";
  }

  bool Kw(int i, string s) => i < T.Count && T[i].Is(s);

  public string Emit(int a, int b)
  {
    var sb = new StringBuilder(); string limit = null; int onTrueAt = -1;
    void Add(string s) { if (sb.Length > 0 && s.Length > 0 && !(s[0] is ',' or ')' or '.') && sb[^1] != '(' && sb[^1] != '.') sb.Append(' '); sb.Append(s); }
    for (int i = a; i < b; i++)
    {
      if (i == onTrueAt) { Add("ON true"); onTrueAt = -1; }
      var t = T[i]; var u = t.U;
      bool call = i + 1 < b && T[i + 1].IsOp("(");
      int m = call ? Parser.Match(T, i + 1) : -1;
      switch (t.K)
      {
        case TK.Str: Add(Lit(t.T)); continue;
        case TK.Hex: Add($"'\\x{t.T}'::bytea"); continue;
        case TK.Num: Add(t.T); continue;
        case TK.Var:
          switch (u)
          {
            case "@@ROWCOUNT": Add(RowCount.ToString()); continue;
            case "@@IDENTITY": Add("scope_identity()"); continue;
            case "@@TRANCOUNT": Add(TranCount.ToString()); continue;
            case "@@VERSION": Add("'SQL Server stand-in 11.0.2100.60 on PostgreSQL'"); continue;
          }
          var v = Lookup?.Invoke(t.T) ?? throw new SqlError(137, $"Must declare the scalar variable \"{t.T}\".");
          if (v.Text != null) Add(v.Text);
          else
          {
            int k = Used.IndexOf(v); if (k < 0) { Used.Add(v); k = Used.Count - 1; }
            Add("$" + (k + 1));
          }
          continue;
        case TK.Op:
          if (t.T == "(")
          {
            int j = Parser.Match(T, i);
            // Table hints in parentheses are dropped, so NOLOCK and similar hints have no effect
            // on locking here.
            if (j == i + 2 && Hints.Contains(T[i + 1].U)) { i = j; continue; }
            var prev = i > a ? T[i - 1] : null;
            if (prev != null && prev.IsName && !NotAlias.Contains(prev.U) && !prev.Is("IN") && !prev.Is("KEY"))
            {
              var args = Args(i + 1, j).Where(r => !(r[1] - r[0] == 1 && T[r[0]].Is("DEFAULT"))).Select(E);
              sb.Append("(" + string.Join(", ", args) + ")");
            }
            else Add("(" + Emit(i + 1, j) + ")");
            i = j; continue;
          }
          Add(t.T switch { "!<" => ">=", "!>" => "<=", _ => t.T }); continue;
        case TK.QId:
          if (u == "DBO" && i + 1 < b && T[i + 1].IsOp(".")) { i++; continue; }
          if (i + 3 < b && T[i + 1].IsOp(".") && T[i + 2].IsName && T[i + 2].U == "DBO") { i++; continue; }
          Add(Name(t.T)); continue;
      }
      // identifiers and keywords
      if (u == "DBO" && i + 1 < b && T[i + 1].IsOp(".")) { i++; continue; }
      if (i + 3 < b && T[i + 1].IsOp(".") && T[i + 2].IsName && T[i + 2].U == "DBO") { i++; continue; }
      if (u == "SYS" && i + 2 < b && T[i + 1].IsOp(".") && T[i + 2].Is("DATABASES"))
      {
        i += 2;
        Add("(SELECT CAST(datname AS citext) AS name, CAST(oid AS int) AS database_id FROM pg_database WHERE datallowconn)");
        if (!(i + 1 < b && (T[i + 1].Is("AS") || (T[i + 1].IsName && !NotAlias.Contains(T[i + 1].U))))) Add("databases");
        continue;
      }
      if (call)
      {
        var args = Args(i + 2, m);
        switch (u)
        {
          case "ISNULL": Add("COALESCE(" + string.Join(", ", args.Select(E)) + ")"); i = m; continue;
          case "ISNUMERIC": Add($@"(CASE WHEN CAST({E(args[0])} AS text) ~ '^\s*[-+]?([0-9]+\.?[0-9]*|\.[0-9]+)\s*$' THEN 1 ELSE 0 END)"); i = m; continue;
          case "OBJECT_ID": Add($"CAST(CAST(to_regclass(lower({E(args[0])})) AS oid) AS int)"); i = m; continue;
          case "COUNT":
            {
              string inner = Emit(i + 2, m);
              if (inner.Trim() == "*") inner = "*";
              string over = "";
              if (Kw(m + 1, "OVER") && m + 2 < b) { int o = Parser.Match(T, m + 2); over = " OVER (" + Emit(m + 3, o) + ")"; m = o; }
              Add($"CAST(count({inner}){over} AS int)"); i = m; continue;
            }
          case "YEAR": case "MONTH": case "DAY":
            Add($"CAST(EXTRACT({u.ToLowerInvariant()} FROM {Emit(i + 2, m)}) AS int)"); i = m; continue;
          case "DATEPART":
            {
              string p = Date(T[args[0][0]].T), x = E(args[1]);
              Add(p == "dow" ? $"(CAST(EXTRACT(dow FROM {x}) AS int) + 1)" : p == "millisecond" ? $"(CAST(EXTRACT(milliseconds FROM {x}) AS int) % 1000)" : $"CAST(EXTRACT({p} FROM {x}) AS int)");
              i = m; continue;
            }
          case "CAST":
            {
              int asAt = -1, d = 0;
              for (int k = i + 2; k < m; k++) { if (T[k].IsOp("(")) d++; else if (T[k].IsOp(")")) d--; else if (d == 0 && T[k].Is("AS")) asAt = k; }
              int ti = asAt + 1; string ty = Type(T, ref ti);
              Add($"CAST({Emit(i + 2, asAt)} AS {ty})"); i = m; continue;
            }
          case "CONVERT":
            {
              int ti = args[0][0]; string ty = Type(T, ref ti);
              Add(Conv(ty, E(args[1]), args.Count > 2 ? Emit(args[2][0], args[2][1]).Trim() : null)); i = m; continue;
            }
          case "SERVERPROPERTY":
            {
              string p = args.Count > 0 ? T[args[0][0]].T.ToUpperInvariant() : "";
              // Only these four properties get fixed answers and every other one gives NULL,
              // whereas SQL Server answers many more.
              Add(p switch { "ENGINEEDITION" => "3", "PRODUCTVERSION" => "'11.0.2100.60'", "EDITION" => "'Developer Edition (64-bit)'", "PRODUCTLEVEL" => "'RTM'", _ => "NULL" });
              i = m; continue;
            }
        }
      }
      switch (u)
      {
        case "TOP":
          {
            string n;
            if (i + 1 < b && T[i + 1].IsOp("(")) { int j = Parser.Match(T, i + 1); n = Emit(i + 2, j); i = j; }
            else { n = Emit(i + 1, i + 2); i++; }
            // TOP ... PERCENT sets no limit, WITH TIES is dropped, and TOP on UPDATE or DELETE
            // still affects every matching row; SQL Server honours all three.
            bool pct = Kw(i + 1, "PERCENT"); if (pct) i++;
            if (Kw(i + 1, "WITH") && Kw(i + 2, "TIES")) i += 2;
            var before = T[a].U;
            if (!pct && before is not ("UPDATE" or "DELETE")) limit = n;
            continue;
          }
        case "OUTER": case "CROSS":
          if (Kw(i + 1, "APPLY"))
          {
            Add(u == "OUTER" ? "LEFT JOIN LATERAL" : "CROSS JOIN LATERAL"); i++;
            if (u == "OUTER")
            {
              int k = i + 1;
              if (k < b && T[k].IsOp("(")) k = Parser.Match(T, k) + 1;
              else { while (k + 1 < b && T[k + 1].IsOp(".")) k += 2; k++; if (k < b && T[k].IsOp("(")) k = Parser.Match(T, k) + 1; }
              if (Kw(k, "AS")) k += 2; else if (k < b && T[k].IsName && !NotAlias.Contains(T[k].U)) k++;
              onTrueAt = k;
            }
            continue;
          }
          break;
        case "WITH":
          if (i + 1 < b && T[i + 1].IsOp("(") && i + 2 < b && (Hints.Contains(T[i + 2].U) || (i + 3 < b && T[i + 3].IsOp("="))))
          { i = Parser.Match(T, i + 1); continue; }
          if (Kw(i + 1, "CHECK") || Kw(i + 1, "NOCHECK")) { i++; continue; }
          // A common table expression may refer to itself in T-SQL; PostgreSQL wants RECURSIVE.
          if (i + 2 < b && T[i + 1].IsName && Kw(i + 2, "AS")) { Add("WITH RECURSIVE"); continue; }
          break;
        // Query hints in OPTION(...) are dropped unread.
        case "OPTION": if (i + 1 < b && T[i + 1].IsOp("(")) { i = Parser.Match(T, i + 1); continue; } break;
        case "CLUSTERED": case "NONCLUSTERED": case "ROWGUIDCOL": continue;
        // The collation name is skipped along with COLLATE, so the clause changes no comparison
        // here.
        case "COLLATE": i++; continue;
        case "ON":
          if (i + 1 < b && T[i + 1].IsName && T[i + 1].U == "PRIMARY" && !Kw(i + 2, "KEY")) { i++; continue; }
          break;
        case "TEXTIMAGE_ON": i++; continue;
        case "CURRENT_TIMESTAMP": Add("LOCALTIMESTAMP"); continue;
        case "INSERT": Add("INSERT"); if (!Kw(i + 1, "INTO")) Add("INTO"); continue;
        case "DELETE": Add("DELETE"); if (!Kw(i + 1, "FROM") && i == a) Add("FROM"); continue;
        case "FROM": if (T[a].Is("DELETE") && i > a + 1 && !Kw(a + 1, "FROM")) { Add("USING"); continue; } break;
        case "OUTPUT":
          {
            int k = i + 1, d = 0;
            for (; k < b; k++)
            {
              if (T[k].IsOp("(")) d++; else if (T[k].IsOp(")")) d--;
              else if (d == 0 && (T[k].Is("VALUES") || T[k].Is("SELECT") || T[k].Is("DEFAULT") || T[k].Is("WHERE") || T[k].Is("FROM") || T[k].Is("INTO"))) break;
            }
            var sb2 = new StringBuilder();
            for (int x = i + 1; x < k; x++)
            {
              if ((T[x].Is("INSERTED") || T[x].Is("DELETED")) && x + 1 < k && T[x + 1].IsOp(".")) { x++; continue; }
              sb2.Append(Emit(x, x + 1)).Append(' ');
            }
            Returning = sb2.ToString().Replace(" ,", ",");
            i = k - 1; continue;
          }
      }
      var lower = t.T.ToLowerInvariant();
      Add(PgReserved.Contains(lower) && !call ? Name(lower) : lower);
    }
    if (onTrueAt >= 0) Add("ON true");
    if (limit != null) Add("LIMIT " + limit);
    return sb.ToString();
  }

  public string Statement()
  {
    var s = Emit(0, T.Count);
    if (Returning != null) s += " RETURNING " + Returning;
    return s;
  }
}

public sealed class SqlError : Exception
{
  public int Number; public byte Class;
  public SqlError(int number, string msg, byte cls = 16) : base(msg) { Number = number; Class = cls; }
}
