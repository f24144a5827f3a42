// Stand-in for Microsoft SQL Server used by the tests and the example: it speaks TDS and hands the
// work on to PostgreSQL. This file: the statements that need more than a rewrite (databases,
// transactions, DDL, views, functions, procedures, EXEC, variables).
using System.Text;
using Npgsql;

namespace SqlServerStandIn;

public sealed partial class Session
{
  /// <summary>
  /// Executes, against PostgreSQL, the T-SQL statements that a plain rewrite cannot carry.
  /// Statement dispatches on the first keyword and lets every other statement fall through to Rw
  /// and Query. Procedures are stored in _tds_procs as tab-separated parameter lines plus
  /// re-serialized T-SQL text. EXEC replays that text in a fresh Ctx, with the arguments bound as
  /// variables.
  /// </summary>
  static bool K(List<Tok> t, int i, string s) => i < t.Count && t[i].Is(s);

  static string LastName(List<Tok> t, ref int i)
  {
    string n = t[i].T; i++;
    while (i + 1 < t.Count && t[i].IsOp(".")) { i++; if (t[i].IsOp(".")) continue; n = t[i].T; i++; }
    return n.ToLowerInvariant();
  }

  Rw NewRw(List<Tok> t, Ctx ctx) => new(t, ctx.Lookup) { RowCount = ctx.RowCount, TranCount = inTx ? 1 : 0 };

  void Statement(List<Tok> t, Ctx ctx)
  {
    if (t.Count == 0) return;
    string u0 = t[0].U, u1 = t.Count > 1 ? t[1].U : "";
    switch (u0)
    {
      case "SET": Set(t, ctx); return;
      // PRINT sends no message to the client, and GRANT, DENY and REVOKE change no permissions
      // here, unlike SQL Server.
      case "PRINT": case "GRANT": case "DENY": case "REVOKE": case "DBCC": case "CHECKPOINT": return;
      case "RETURN": ctx.Stop = true; return;
      case "BEGIN":
        if (u1 is "TRAN" or "TRANSACTION" or "DISTRIBUTED") { if (!inTx) Begin(ctx.W, 0); else Exec("SELECT 1"); Done(ctx, 0, false); }
        return;
      // COMMIT ends the whole transaction even after a nested BEGIN TRAN, and neither statement
      // raises an error when no transaction is open. SQL Server commits only at the outermost
      // COMMIT and reports an error when there is no transaction.
      case "COMMIT": case "ROLLBACK":
        if (inTx) End(ctx.W, u0 == "COMMIT");
        Done(ctx, 0, false); return;
      case "EXEC": case "EXECUTE": ExecStmt(t, ctx); return;
      case "USE":
        {
          string name = t[1].T;
          if (!DbExists(PgName(name))) throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
          pg.Dispose(); pg = Open(PgName(name));
          ctx.W.EnvChangeStr(1, name, db); db = name; return;
        }
      case "TRUNCATE":
        {
          var rw = NewRw(t, ctx); Query(rw.Statement() + " RESTART IDENTITY", rw.Used, ctx, null, 0); return;
        }
      case "CREATE": case "ALTER": case "DROP":
        {
          int i = 1;
          if (K(t, i, "OR") && K(t, i + 1, "ALTER")) i += 2;
          if (K(t, i, "UNIQUE")) i++;
          if (K(t, i, "CLUSTERED") || K(t, i, "NONCLUSTERED")) i++;
          string what = i < t.Count ? t[i].U : "";
          if (u0 != "DROP" && what is "PROC" or "PROCEDURE") { CreateProc(t, i + 1); Done(ctx, 0, false); return; }
          if (u0 != "DROP" && what == "FUNCTION") { CreateFunction(t, i + 1, ctx); Done(ctx, 0, false); return; }
          if (u0 != "DROP" && what == "VIEW") { CreateView(t, i + 1, ctx); Done(ctx, 0, false); return; }
          if (what == "DATABASE") { Database(u0, t, i + 1); Done(ctx, 0, false); return; }
          if (u0 == "CREATE" && what == "TABLE") { CreateTable(t, i + 1, ctx); Done(ctx, 0, false); return; }
          if (u0 == "CREATE" && what == "INDEX") { Index(t, i, ctx); Done(ctx, 0, false); return; }
          if (u0 == "ALTER" && what == "TABLE") { AlterTable(t, ctx); Done(ctx, 0, false); return; }
          if (u0 == "DROP" && what is "PROC" or "PROCEDURE")
          {
            int j = i + 1; bool ifEx = K(t, j, "IF"); if (ifEx) j += 2;
            string n = LastName(t, ref j);
            using var c = new NpgsqlCommand("DELETE FROM _tds_procs WHERE name = @n", pg);
            c.Parameters.AddWithValue("n", n);
            if (c.ExecuteNonQuery() == 0 && !ifEx) throw new SqlError(3701, $"Cannot drop the procedure '{n}', because it does not exist or you do not have permission.");
            Done(ctx, 0, false); return;
          }
          if (u0 == "DROP" && what == "INDEX")
          {
            int j = i + 1; bool ifEx = K(t, j, "IF"); if (ifEx) j += 2;
            string idx = t[j].T; j += 2;
            Exec($"DROP INDEX {(ifEx ? "IF EXISTS " : "")}{Rw.Name(LastName(t, ref j) + "_" + idx)}"); Done(ctx, 0, false); return;
          }
          // CASCADE also drops dependent objects, whereas SQL Server refuses to drop a table that
          // a foreign key references.
          if (u0 == "DROP" && what is "TABLE" or "VIEW" or "FUNCTION") { var dr = NewRw(t, ctx); Exec(dr.Statement() + " CASCADE"); Done(ctx, 0, false); return; }
          // These statements are skipped silently, where SQL Server would create, alter or drop
          // these objects.
          if (what is "TRIGGER" or "USER" or "LOGIN" or "ROLE" or "SCHEMA" or "STATISTICS" or "FULLTEXT") return;
          break;
        }
    }
    var r = NewRw(t, ctx);
    var sql = r.Statement();
    int kind = u0 switch { "INSERT" => 0xC3, "UPDATE" => 0xC5, "DELETE" => 0xC4, "MERGE" => 0x117, "SELECT" or "WITH" => 0xC1, _ => 0 };
    Query(sql, r.Used, ctx, t, kind);
  }

  static int FirstComma(List<Tok> t, int a, int b)
  {
    int d = 0;
    for (int i = a; i < b; i++) { if (t[i].IsOp("(")) d++; else if (t[i].IsOp(")")) d--; else if (d == 0 && t[i].IsOp(",")) return i; }
    return b;
  }

  void Set(List<Tok> t, Ctx ctx)
  {
    // Only NOCOUNT and the transaction isolation level are handled; every other SQL Server SET
    // option is ignored.
    string u1 = t.Count > 1 ? t[1].U : "";
    if (u1 == "NOCOUNT") { nocount = K(t, 2, "ON"); return; }
    if (u1 == "TRANSACTION" && t.Count > 4)
    {
      var lvl = string.Join(" ", t.Skip(4).Select(x => x.U));
      iso = lvl.StartsWith("REPEATABLE") || lvl == "SNAPSHOT" ? "REPEATABLE READ" : lvl == "SERIALIZABLE" ? "SERIALIZABLE" : "READ COMMITTED";
      if (inTx) { try { Exec("SET TRANSACTION ISOLATION LEVEL " + iso); } catch (PostgresException) { } }
      return;
    }
  }

  void Assign(Var v, string expr, List<Var> used)
  {
    var val = Scalar($"SELECT CAST({expr} AS {v.SqlType ?? "text"})", used);
    if (val is string s) { v.Text = Rw.Lit(s); v.Value = null; }
    else if (val == null) { v.Text = v.SqlType != null ? $"CAST(NULL AS {v.SqlType})" : "NULL"; }
    else { v.Text = null; v.Value = val; v.Type = Infer(val); }
  }

  static NpgsqlTypes.NpgsqlDbType Infer(object v) => v switch
  {
    int => NpgsqlTypes.NpgsqlDbType.Integer, long => NpgsqlTypes.NpgsqlDbType.Bigint, short => NpgsqlTypes.NpgsqlDbType.Smallint,
    bool => NpgsqlTypes.NpgsqlDbType.Boolean, decimal => NpgsqlTypes.NpgsqlDbType.Numeric, double => NpgsqlTypes.NpgsqlDbType.Double,
    float => NpgsqlTypes.NpgsqlDbType.Real, DateTime => NpgsqlTypes.NpgsqlDbType.Timestamp, Guid => NpgsqlTypes.NpgsqlDbType.Uuid,
    byte[] => NpgsqlTypes.NpgsqlDbType.Bytea, TimeSpan => NpgsqlTypes.NpgsqlDbType.Interval, _ => NpgsqlTypes.NpgsqlDbType.Unknown
  };

  void Database(string verb, List<Tok> t, int i)
  {
    string name = t[i].T, pgn = PgName(name);
    if (verb == "ALTER") return;
    using var admin = Open("postgres");
    try
    {
      if (verb == "CREATE") new NpgsqlCommand($"CREATE DATABASE {Rw.Name(pgn)}", admin).ExecuteNonQuery();
      else
      {
        if (pgn == "postgres") throw new SqlError(3701, "Cannot drop a system database.");
        // FORCE ends other sessions on the database, whereas SQL Server refuses to drop a database
        // that is in use.
        new NpgsqlCommand($"DROP DATABASE {Rw.Name(pgn)} WITH (FORCE)", admin).ExecuteNonQuery();
        lock (Gate) Ready.Remove(pgn);
      }
    }
    catch (PostgresException e) when (e.SqlState == "42P04") { throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name."); }
    catch (PostgresException e) when (e.SqlState == "3D000") { throw new SqlError(3701, $"Cannot drop the database '{name}', because it does not exist or you do not have permission."); }
    if (verb == "CREATE") Open(pgn).Dispose();
  }

  static List<Tok> Without(List<Tok> t, int a, int b, params string[] drop) =>
    t.Skip(a).Take(b - a).Where(x => !(x.K == TK.Id && drop.Contains(x.U))).ToList();

  string ColumnDef(List<Tok> t, int s, int e, Ctx ctx)
  {
    var sb = new StringBuilder(Rw.Name(t[s].T));
    int k = s + 1;
    sb.Append(' ').Append(Rw.Type(t, ref k));
    var rest = new List<Tok>();
    for (; k < e; k++)
    {
      if (t[k].Is("IDENTITY"))
      {
        string opt = "";
        if (k + 1 < e && t[k + 1].IsOp("("))
        {
          int m = Parser.Match(t, k + 1); var a = t.Skip(k + 2).Take(m - k - 2).Where(x => !x.IsOp(",")).Select(x => x.T).ToList();
          if (a.Count == 2) opt = $" (START WITH {a[0]} INCREMENT BY {a[1]})";
          k = m;
        }
        // Explicit values for this column are then accepted without SET IDENTITY_INSERT ON, which
        // SQL Server requires.
        sb.Append(" GENERATED BY DEFAULT AS IDENTITY" + opt);
        continue;
      }
      rest.Add(t[k]);
    }
    if (rest.Count > 0) sb.Append(' ').Append(new Rw(rest, ctx.Lookup).Emit(0, rest.Count));
    return sb.ToString();
  }

  static readonly string[] Constr = { "CONSTRAINT", "PRIMARY", "FOREIGN", "UNIQUE", "CHECK" };

  string Element(List<Tok> t, int s, int e, Ctx ctx)
  {
    if (t[s].K == TK.Id && Constr.Contains(t[s].U))
    {
      var l = Without(t, s, e, "ASC", "DESC");
      return new Rw(l, ctx.Lookup).Emit(0, l.Count);
    }
    if (t[s].Is("INDEX")) return null;
    return ColumnDef(t, s, e, ctx);
  }

  List<string> Elements(List<Tok> t, int a, int b, Ctx ctx)
  {
    var r = new List<string>();
    for (int s = a; s < b;)
    {
      int e = FirstComma(t, s, b);
      var el = Element(t, s, e, ctx); if (el != null) r.Add(el);
      s = e + 1;
    }
    return r;
  }

  void CreateTable(List<Tok> t, int i, Ctx ctx)
  {
    string name = LastName(t, ref i);
    int m = Parser.Match(t, i);
    Exec($"CREATE TABLE {Rw.Name(name)} ({string.Join(", ", Elements(t, i + 1, m, ctx))})");
  }

  void AlterTable(List<Tok> t, Ctx ctx)
  {
    var l = Without(t, 0, t.Count, "ASC", "DESC");
    Exec(new Rw(l, ctx.Lookup).Statement());
  }

  void Index(List<Tok> t, int i, Ctx ctx)
  {
    int ni = i + 1; string idx = t[ni].T;
    int j = ni + 2; string table = LastName(t, ref j);
    var l = new List<Tok>(t);
    l[ni] = new Tok { K = TK.QId, T = table + "_" + idx };
    var rw = new Rw(l, ctx.Lookup);
    Exec(rw.Statement());
  }

  void CreateView(List<Tok> t, int i, Ctx ctx)
  {
    string name = LastName(t, ref i);
    while (i < t.Count && !t[i].Is("AS")) i++;
    var rw = NewRw(t, ctx);
    var body = rw.Emit(i + 1, t.Count);
    Exec($"CREATE OR REPLACE VIEW {Rw.Name(name)} AS {body}");
  }

  List<(string name, string type, int defA, int defB)> Params(List<Tok> t, ref int i, bool forFunc)
  {
    var r = new List<(string, string, int, int)>();
    bool paren = i < t.Count && t[i].IsOp("(");
    int end = t.Count;
    if (paren) end = Parser.Match(t, i);
    else for (int j = i + 1, d = 0; j < t.Count; j++) { if (t[j].IsOp("(")) d++; else if (t[j].IsOp(")")) d--; else if (d == 0 && t[j].Is("AS") && t[j - 1].K != TK.Var) { end = j; break; } }
    if (paren) i++;
    while (i < end && t[i].K == TK.Var)
    {
      string n = t[i].T; i++;
      if (K(t, i, "AS")) i++;
      string type = Rw.Type(t, ref i, forFunc);
      int da = -1, db = -1;
      if (i < end && t[i].IsOp("=")) { da = i + 1; db = FirstComma(t, da, end); int x = db; while (x > da && (t[x - 1].Is("OUTPUT") || t[x - 1].Is("OUT") || t[x - 1].Is("READONLY"))) x--; db = x; i = FirstComma(t, da, end); }
      while (i < end && !t[i].IsOp(",")) i++;
      if (i < end) i++;
      r.Add((n, type, da, db));
    }
    if (paren) i = end + 1;
    return r;
  }

  void CreateFunction(List<Tok> t, int i, Ctx ctx)
  {
    string name = LastName(t, ref i);
    var ps = Params(t, ref i, true);
    // Scalar and multi-statement functions are refused, though SQL Server accepts them.
    if (!K(t, i, "RETURNS") || !K(t, i + 1, "TABLE")) throw new NotSupportedException("only inline table-valued functions are supported");
    string qn = Rw.Name(name);
    var sig = string.Join(", ", ps.Select(p => p.type + (p.defA >= 0 ? " DEFAULT " + new Rw(t, ctx.Lookup).Emit(p.defA, p.defB) : "")));
    Func<string, Var> byPos = n => { int k = ps.FindIndex(p => string.Equals(p.name, n, StringComparison.OrdinalIgnoreCase)); return k < 0 ? null : new Var { Text = "$" + (k + 1) }; };
    while (i < t.Count && !t[i].Is("RETURN")) i++;
    int a = i + 1, b = t.Count;
    while (b > a && t[b - 1].IsOp(";")) b--;
    if (t[a].IsOp("(") && Parser.Match(t, a) == b - 1) { a++; b--; }
    var nulls = new Rw(t, n => { int k = ps.FindIndex(p => string.Equals(p.name, n, StringComparison.OrdinalIgnoreCase)); return k < 0 ? null : new Var { Text = $"CAST(NULL AS {ps[k].type})" }; });
    Exec("DROP VIEW IF EXISTS pg_temp._tds_fn; CREATE TEMP VIEW _tds_fn AS " + nulls.Emit(a, b));
    var cols = new List<string>();
    using (var c = new NpgsqlCommand("SELECT attname, format_type(atttypid, atttypmod) FROM pg_attribute WHERE attrelid = 'pg_temp._tds_fn'::regclass AND attnum > 0 AND NOT attisdropped ORDER BY attnum", pg))
    using (var rd = c.ExecuteReader()) while (rd.Read()) cols.Add(Rw.Name(rd.GetString(0)) + " " + rd.GetString(1));
    Exec("DROP VIEW pg_temp._tds_fn");
    var body = new Rw(t, byPos).Emit(a, b);
    Exec($"DROP FUNCTION IF EXISTS {qn}");
    Exec($"CREATE FUNCTION {qn}({sig}) RETURNS TABLE({string.Join(", ", cols)}) LANGUAGE sql STABLE AS $tdsfn$ {body} $tdsfn$");
  }

  void CreateProc(List<Tok> t, int i)
  {
    string name = LastName(t, ref i);
    if (i < t.Count && t[i].IsOp(";")) i++;
    var ps = Params(t, ref i, false);
    var sb = new StringBuilder();
    foreach (var p in ps)
      sb.Append(p.name).Append('\t').Append(p.type).Append('\t').Append(p.defA >= 0 ? string.Join(" ", t.Skip(p.defA).Take(p.defB - p.defA).Select(x => x.K == TK.Str ? Rw.Lit(x.T) : x.T)) : "").Append('\n');
    while (i < t.Count && !t[i].Is("AS")) i++;
    i++;
    string body = string.Join(" ", t.Skip(i).Select(Orig));
    // An existing procedure is overwritten, just as CREATE VIEW and CREATE FUNCTION here replace
    // theirs; SQL Server's plain CREATE fails when the name is already taken.
    using var c = new NpgsqlCommand("INSERT INTO _tds_procs(name, params, body) VALUES (@n, @p, @b) ON CONFLICT (name) DO UPDATE SET params = EXCLUDED.params, body = EXCLUDED.body", pg);
    c.Parameters.AddWithValue("n", name); c.Parameters.AddWithValue("p", sb.ToString()); c.Parameters.AddWithValue("b", body);
    c.ExecuteNonQuery();
  }

  static string Orig(Tok x) => x.K switch
  {
    TK.Str => "N" + Rw.Lit(x.T),
    TK.QId => "[" + x.T.Replace("]", "]]") + "]",
    TK.Hex => "0x" + x.T,
    _ => x.T
  } + (x.IsOp(";") ? "\n" : "");

  Var ArgVar(List<Tok> t, int a, int b, Ctx ctx)
  {
    if (b - a == 1)
    {
      var x = t[a];
      if (x.K == TK.Var && !x.T.StartsWith("@@")) return ctx.Lookup(x.T) ?? throw new SqlError(137, $"Must declare the scalar variable \"{x.T}\".");
      if (x.K is TK.Str) return new Var { Text = Rw.Lit(x.T) };
      if (x.K is TK.Num || x.Is("NULL")) return new Var { Text = x.T };
      if (x.Is("DEFAULT")) return null;
    }
    var rw = NewRw(t, ctx); var v = new Var();
    Assign(v, rw.Emit(a, b), rw.Used);
    return v;
  }

  void ExecStmt(List<Tok> t, Ctx ctx)
  {
    int i = 1;
    // The return status of EXEC @rc = proc is never assigned to the variable, unlike SQL Server.
    if (i + 1 < t.Count && t[i].K == TK.Var && t[i + 1].IsOp("=")) i += 2;
    string name = LastName(t, ref i);
    var args = new List<(string, Var)>();
    for (int s = i; s < t.Count;)
    {
      int e = FirstComma(t, s, t.Count);
      string pn = null;
      if (e - s >= 3 && t[s].K == TK.Var && t[s + 1].IsOp("=")) { pn = t[s].T; s += 2; }
      int ee = e; while (ee > s && (t[ee - 1].Is("OUTPUT") || t[ee - 1].Is("OUT"))) ee--;
      if (ee > s) args.Add((pn, ArgVar(t, s, ee, ctx)));
      s = e + 1;
    }
    if (name == "sp_executesql")
    {
      var sqlVar = args[0].Item2;
      string sql = sqlVar.Text != null ? Convert.ToString(Scalar("SELECT CAST(" + sqlVar.Text + " AS text)")) : Convert.ToString(sqlVar.Value);
      var inner = new Ctx { W = ctx.W, Rpc = ctx.Rpc };
      foreach (var (pn, v) in args.Skip(2)) if (pn != null) inner.Vars[pn] = v;
      RunSql(sql, inner);
      if (inner.Error) { ctx.Error = true; ctx.Stop = true; }
      return;
    }
    CallProc(name, args, ctx);
  }

  void CallProc(string name, List<(string name, Var v)> args, Ctx ctx)
  {
    name = name.Split('.').Last().Trim('[', ']').ToLowerInvariant();
    string ps, body;
    using (var c = new NpgsqlCommand("SELECT params, body FROM _tds_procs WHERE name = @n", pg))
    {
      c.Parameters.AddWithValue("n", name);
      using var rd = c.ExecuteReader();
      if (!rd.Read())
      {
        // A missing procedure whose name starts with sp_ is skipped silently, whereas SQL Server
        // raises error 2812 for it as well.
        if (name.StartsWith("sp_")) return;
        throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
      }
      ps = rd.GetString(0); body = rd.GetString(1);
    }
    var inner = new Ctx { W = ctx.W, Rpc = ctx.Rpc };
    int pos = 0;
    foreach (var line in ps.Split('\n', StringSplitOptions.RemoveEmptyEntries))
    {
      var f = line.Split('\t');
      Var v = null;
      var named = args.FindIndex(a => a.name != null && string.Equals(a.name, f[0], StringComparison.OrdinalIgnoreCase));
      if (named >= 0) v = args[named].v;
      else if (pos < args.Count && args[pos].name == null || (pos < args.Count && args[pos].name == "")) v = args[pos].v;
      pos++;
      if (v == null) v = new Var { Text = f[2].Length > 0 ? new Rw(Lexer.Lex(f[2]), null).Emit(0, Lexer.Lex(f[2]).Count) : "NULL" };
      inner.Vars[f[0]] = v.Text != null ? new Var { Text = $"CAST({v.Text} AS {f[1]})", SqlType = f[1] } : v;
    }
    RunSql(body, inner);
    if (inner.Error) { ctx.Error = true; ctx.Stop = true; }
  }
}
