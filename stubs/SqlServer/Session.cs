// Stand-in for Microsoft SQL Server used by the tests and the example: it speaks TDS and hands the
// work on to PostgreSQL. This file: one client connection (login, batches, RPC, transactions),
// statement execution on PostgreSQL and the writing of result sets in SQL Server types.
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

public sealed partial class Session
{
  readonly TcpClient client; readonly Tds tds;
  NpgsqlConnection pg; string db = "master", home = "master";
  bool inTx, nocount; long txId; static long txSeq;
  string iso = "READ COMMITTED";
  static readonly HashSet<string> Ready = new(); static readonly object Gate = new();

  sealed class Ctx
  {
    public W W; public bool Rpc; public long RowCount; public bool Stop, Error;
    public Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase);
    public Var Lookup(string n) => Vars.TryGetValue(n, out var v) ? v : null;
  }

  public Session(TcpClient c) { client = c; tds = new Tds(c.GetStream()); }

  public static string PgName(string db) { var d = db.ToLowerInvariant(); return d is "master" or "tempdb" or "model" or "msdb" or "" ? "postgres" : d; }

  public static NpgsqlConnection Open(string pgDb)
  {
    var c = new NpgsqlConnection(Program.PgBase + ";Database=" + pgDb + ";Pooling=false;Search Path=public,pg_catalog;Include Error Detail=true;Timeout=30;Command Timeout=0");
    c.Open();
    lock (Gate)
    {
      if (!Ready.Contains(pgDb))
      {
        using var chk = new NpgsqlCommand("SELECT count(*) FROM pg_proc WHERE proname = '_tds_v1'", c);
        if (Convert.ToInt64(chk.ExecuteScalar()) == 0) { using var cmd = new NpgsqlCommand(Helpers, c); cmd.ExecuteNonQuery(); }
        Ready.Add(pgDb);
      }
    }
    return c;
  }

  static bool DbExists(string pgDb)
  {
    using var c = Open("postgres");
    using var cmd = new NpgsqlCommand("SELECT count(*) FROM pg_database WHERE datname = @n", c);
    cmd.Parameters.AddWithValue("n", pgDb);
    return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
  }

  public void Run()
  {
    while (true)
    {
      var (type, data) = tds.ReadMessage();
      if ((tds.LastStatus & 0x08) != 0 && type != 0x06) Reset();
      switch (type)
      {
        case 0x12: Prelogin(); break;
        case 0x10: if (!Login(data)) return; break;
        case 0x01: { int h = BitConverter.ToInt32(data, 0); Batch(Encoding.Unicode.GetString(data, h, data.Length - h)); break; }
        case 0x03: Rpc(data); break;
        case 0x0E: TransMgr(data); break;
        // Attention is read only after the previous message has been fully answered, so it never
        // cancels a running statement as it does in SQL Server; it only gets the acknowledging
        // DONE.
        case 0x06: { var w = new W(); w.Done(0xFD, 0x20, 0, 0); tds.Send(4, w.ToArray()); break; }
        default: throw new InvalidDataException("packet type " + type);
      }
    }
  }

  /// <summary>
  /// A reset rolls back an open transaction, clears NOCOUNT and returns to the login database only;
  /// SQL Server's connection reset also drops temporary tables and restores other session settings.
  /// </summary>
  void Reset()
  {
    if (inTx) { try { Exec("ROLLBACK"); } catch { } inTx = false; }
    nocount = false;
    if (db != home) { pg.Dispose(); pg = Open(PgName(home)); db = home; }
  }

  /// <summary>
  /// The prelogin reply is one fixed byte sequence and the client's prelogin options are not read,
  /// while SQL Server answers each client's options.
  /// </summary>
  void Prelogin()
  {
    var w = new W();
    byte[] hdr = { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 4, 4, 0, 38, 0, 1, 0xFF };
    w.Raw(hdr); w.Raw(new byte[] { 11, 0, 0x08, 0x34, 0, 0 }); w.B(2); w.B(0); w.I32(0); w.B(0);
    tds.Send(4, w.ToArray());
  }

  /// <summary>
  /// Only the packet size and database name are taken from the login record; user name and password
  /// are never checked, unlike SQL Server, which authenticates the login.
  /// </summary>
  bool Login(byte[] d)
  {
    int packet = BitConverter.ToInt32(d, 8);
    string Str(int off) { int o = BitConverter.ToUInt16(d, off), n = BitConverter.ToUInt16(d, off + 2); return Encoding.Unicode.GetString(d, o, n * 2); }
    string dbName = Str(68); if (dbName == "") dbName = "master";
    var w = new W();
    try
    {
      if (!DbExists(PgName(dbName))) throw new SqlError(4060, $"Cannot open database \"{dbName}\" requested by the login. The login failed.", 11);
      pg = Open(PgName(dbName)); db = home = dbName;
    }
    catch (Exception e)
    {
      var se = e as SqlError;
      w.Error(se?.Number ?? 18456, 1, se?.Class ?? (byte)14, se?.Message ?? "Login failed: " + e.Message);
      w.Done(0xFD, 0x02, 0, 0);
      tds.Send(4, w.ToArray());
      return false;
    }
    w.EnvChangeStr(1, db, "master");
    w.EnvChange(7, new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }, Array.Empty<byte>());
    w.EnvChangeStr(2, "us_english", "");
    var prog = "Microsoft SQL Server";
    w.B(0xAD); w.U16(1 + 4 + 1 + prog.Length * 2 + 4); w.B(1); w.Raw(new byte[] { 0x74, 0, 0, 4 }); w.BVar(prog); w.Raw(new byte[] { 11, 0, 0x08, 0x34 });
    int size = packet < 512 || packet > 32767 ? 4096 : packet;
    w.EnvChangeStr(4, size.ToString(), "4096");
    w.Done(0xFD, 0, 0, 0);
    tds.Send(4, w.ToArray());
    tds.PacketSize = size;
    return true;
  }

  void Batch(string sql)
  {
    Program.Trace("BATCH: " + sql);
    var ctx = new Ctx { W = new W() };
    RunSql(sql, ctx);
    ctx.W.Done(0xFD, ctx.Error ? 2 : 0, 0, 0);
    tds.Send(4, ctx.W.ToArray());
  }

  void Rpc(byte[] d)
  {
    var r = new R(d, BitConverter.ToInt32(d, 0));
    var w = new W();
    while (!r.End)
    {
      string proc; int nl = r.U16();
      if (nl == 0xFFFF) { int id = r.U16(); proc = id == 10 ? "sp_executesql" : "#" + id; }
      else { r.P -= 2; proc = r.UsVar(); }
      r.U16();
      var ps = new List<(string name, string type, object val)>();
      while (!r.End && r.D[r.P] != 0x80 && r.D[r.P] != 0xFF)
      {
        string name = r.BVar(); r.B();
        var (type, val) = r.TypeAndValue();
        ps.Add((name, type, val));
      }
      var ctx = new Ctx { W = w, Rpc = true };
      try
      {
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || proc.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
          string sql = ps.Count > 0 ? ps[0].val as string ?? "" : "";
          foreach (var p in ps.Skip(2)) ctx.Vars[p.name] = MakeVar(p.type, p.val);
          Program.Trace("RPC: " + sql + " | " + string.Join(", ", ps.Skip(2).Select(p => p.name + "=" + p.val)));
          RunSql(sql, ctx);
        }
        else
        {
          Program.Trace("RPC proc: " + proc);
          var args = ps.Select(p => (p.name, MakeVar(p.type, p.val))).ToList();
          CallProc(proc, args, ctx);
        }
      }
      catch (Exception e) { WriteError(ctx, e); }
      // The return status is always written as 0, whereas SQL Server reports the value from the
      // procedure's RETURN.
      w.B(0x79); w.I32(0);
      w.Done(0xFE, ctx.Error ? 2 : 0, 0, 0);
      if (!r.End) r.B();
    }
    tds.Send(4, w.ToArray());
  }

  static Var MakeVar(string type, object val)
  {
    var t = Rw.DbType(type);
    if (val is DBNull) return t == NpgsqlDbType.Unknown ? new Var { Text = "NULL" } : new Var { Value = DBNull.Value, Type = t, SqlType = type };
    if (val is string s) return new Var { Text = Rw.Lit(s.Replace("\0", "")) };
    if (val is DateTime dt) val = DateTime.SpecifyKind(dt, DateTimeKind.Unspecified);
    if (val is DateTimeOffset dto) val = dto.ToUniversalTime();
    if (t == NpgsqlDbType.Unknown) return new Var { Text = Rw.Lit(Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture)) };
    return new Var { Value = val, Type = t, SqlType = type };
  }

  void TransMgr(byte[] d)
  {
    var r = new R(d, BitConverter.ToInt32(d, 0));
    int req = r.U16();
    Program.Trace("TM " + req + " " + Convert.ToHexString(d));
    var w = new W();
    try
    {
      // Requests other than begin (5) and commit or rollback (7, 8), such as savepoints, do
      // nothing and still get a plain DONE.
      switch (req)
      {
        case 5: { int lvl = r.B(); Begin(w, lvl); break; }
        case 7: case 8:
          {
            if (!r.End) r.BVar();
            End(w, req == 7);
            if (!r.End && r.B() == 1) { int lvl = r.B(); Begin(w, lvl); }
            break;
          }
      }
    }
    catch (Exception e) { WriteError(new Ctx { W = w }, e); }
    w.Done(0xFD, 0, 0, 0);
    tds.Send(4, w.ToArray());
  }

  void Begin(W w, int lvl)
  {
    if (lvl > 0) iso = lvl switch { 3 => "REPEATABLE READ", 4 => "SERIALIZABLE", 5 => "REPEATABLE READ", _ => "READ COMMITTED" };
    Exec("BEGIN ISOLATION LEVEL " + iso);
    inTx = true; txId = Interlocked.Increment(ref txSeq);
    w.EnvChange(8, BitConverter.GetBytes(txId), Array.Empty<byte>());
  }

  void End(W w, bool commit)
  {
    if (inTx) Exec(commit ? "COMMIT" : "ROLLBACK");
    inTx = false;
    w.EnvChange(commit ? (byte)9 : (byte)10, Array.Empty<byte>(), BitConverter.GetBytes(txId));
  }

  void Exec(string sql) { Program.Trace("PG: " + sql); using var c = new NpgsqlCommand(sql, pg); c.ExecuteNonQuery(); }

  object Scalar(string sql, List<Var> used = null)
  {
    using var c = Cmd(sql, used);
    var v = c.ExecuteScalar();
    return v is DBNull ? null : v;
  }

  NpgsqlCommand Cmd(string sql, List<Var> used)
  {
    var c = new NpgsqlCommand(sql, pg);
    if (used != null) foreach (var v in used) c.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = v.Type, Value = v.Value ?? DBNull.Value });
    return c;
  }

  void WriteError(Ctx ctx, Exception e)
  {
    ctx.Error = true; ctx.Stop = true;
    int num = 50000; byte cls = 16; string msg = e.Message;
    if (e is SqlError se) { num = se.Number; cls = se.Class; }
    else if (e is PostgresException pe)
    {
      msg = pe.MessageText + (pe.Detail != null ? " " + pe.Detail : "");
      // Only the listed SQLSTATE codes map to SQL Server error numbers and all others become
      // 50000; the message text stays PostgreSQL's, apart from the prefixes added for key
      // conflicts, so it differs from SQL Server's wording.
      num = pe.SqlState switch
      {
        "23505" => 2627, "23503" => 547, "23502" => 515, "42P01" => 208, "42703" => 207, "42883" => 4121, "40P01" => 1205,
        "22001" => 8152, "22003" => 8115, "22012" => 8134, "42P07" => 2714, "3D000" => 911, "42601" => 102, "57014" => 3980, _ => 50000
      };
      if (num == 2627) msg = "Violation of UNIQUE KEY constraint '" + pe.ConstraintName + "'. Cannot insert duplicate key in object '" + pe.TableName + "'. " + msg;
      if (num == 547) msg = "The statement conflicted with the FOREIGN KEY constraint \"" + pe.ConstraintName + "\". " + msg;
    }
    else if (e is NotSupportedException or InvalidOperationException or ArgumentException or FormatException or IndexOutOfRangeException) msg = "Stand-in: " + e.Message;
    else if (e is NpgsqlException ne) msg = ne.Message;
    Program.Trace("ERROR " + num + ": " + msg);
    ctx.W.Error(num, 1, cls, msg);
    ctx.W.Done(ctx.Rpc ? (byte)0xFF : (byte)0xFD, 0x02 | 0x01, 0, 0);
  }

  void RunSql(string sql, Ctx ctx)
  {
    try
    {
      foreach (var batch in Lexer.Batches(Lexer.Lex(sql)))
        foreach (var n in Parser.Parse(batch)) { if (ctx.Stop) return; Node(n, ctx); }
    }
    catch (Exception e) { WriteError(ctx, e); }
  }

  void Node(Node n, Ctx ctx)
  {
    if (ctx.Stop) return;
    switch (n)
    {
      case Stmt s: Statement(s.T, ctx); break;
      case Block b: foreach (var x in b.Body) Node(x, ctx); break;
      case IfNode f:
        var rw = new Rw(f.Cond, ctx.Lookup) { RowCount = ctx.RowCount, TranCount = inTx ? 1 : 0 };
        var cond = rw.Emit(0, f.Cond.Count);
        bool yes = Convert.ToInt32(Scalar($"SELECT CASE WHEN {cond} THEN 1 ELSE 0 END", rw.Used)) == 1;
        if (yes) Node(f.Then, ctx); else if (f.Else != null) Node(f.Else, ctx);
        break;
    }
  }

  void Done(Ctx ctx, long count, bool hasCount, int cmd = 0)
  {
    ctx.RowCount = count;
    ctx.W.Done(ctx.Rpc ? (byte)0xFF : (byte)0xFD, 0x01 | (hasCount && !nocount ? 0x10 : 0), cmd, count);
  }

  /// <summary>Runs rewritten SQL and writes its result sets / counts.</summary>
  void Query(string sql, List<Var> used, Ctx ctx, List<Tok> names, int cmdKind)
  {
    Program.Trace("PG: " + sql);
    using var c = Cmd(sql, used);
    using var rd = c.ExecuteReader();
    do
    {
      if (rd.FieldCount > 0) { long n = Results.Write(rd, ctx.W, names); Done(ctx, n, true, 0xC1); }
      else Done(ctx, Math.Max(0, rd.RecordsAffected), cmdKind != 0, cmdKind);
    } while (rd.NextResult());
  }

  /// <summary>
  /// getdate and sysdatetime return LOCALTIMESTAMP, which PostgreSQL fixes at the start of the
  /// transaction, while SQL Server gives the current time; scope_identity returns lastval(), the
  /// session's latest sequence value from any table or scope, not only the current scope's
  /// identity.
  /// </summary>
  const string Helpers = @"
CREATE EXTENSION IF NOT EXISTS citext;
CREATE TABLE IF NOT EXISTS _tds_procs(name text PRIMARY KEY, params text NOT NULL, body text NOT NULL);
CREATE OR REPLACE FUNCTION _tds_cat(text, text) RETURNS citext LANGUAGE sql IMMUTABLE AS 'SELECT CAST($1 || $2 AS citext)';
CREATE OR REPLACE FUNCTION _tds_catci(citext, citext) RETURNS citext LANGUAGE sql IMMUTABLE AS 'SELECT CAST(CAST($1 AS text) || CAST($2 AS text) AS citext)';
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = _tds_cat);
CREATE OPERATOR + (LEFTARG = citext, RIGHTARG = citext, FUNCTION = _tds_catci);
CREATE OR REPLACE FUNCTION _tds_bi_eq(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
CREATE OR REPLACE FUNCTION _tds_ib_eq(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $2 = ($1 <> 0)';
CREATE OR REPLACE FUNCTION _tds_bi_ne(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> ($2 <> 0)';
CREATE OR REPLACE FUNCTION _tds_ib_ne(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $2 <> ($1 <> 0)';
CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = _tds_bi_eq);
CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = _tds_ib_eq);
CREATE OPERATOR <> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = _tds_bi_ne);
CREATE OPERATOR <> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = _tds_ib_ne);
CREATE AGGREGATE sum(integer) (SFUNC = int4pl, STYPE = integer);
CREATE AGGREGATE sum(bigint) (SFUNC = int8pl, STYPE = bigint);
CREATE OR REPLACE FUNCTION scope_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS $$BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END$$;
CREATE OR REPLACE FUNCTION len(text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$SELECT length(rtrim($1, ' '))$$;
CREATE OR REPLACE FUNCTION charindex(citext, citext) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT strpos($2, $1)';
CREATE OR REPLACE FUNCTION charindex(citext, citext, integer) RETURNS integer LANGUAGE sql IMMUTABLE AS
'SELECT CASE WHEN $3 <= 1 THEN strpos($2, $1) WHEN strpos(CAST(substr($2, $3) AS citext), $1) = 0 THEN 0 ELSE strpos(CAST(substr($2, $3) AS citext), $1) + $3 - 1 END';
CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT LOCALTIMESTAMP';
CREATE OR REPLACE FUNCTION sysdatetime() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT LOCALTIMESTAMP';
CREATE OR REPLACE FUNCTION getutcdate() RETURNS timestamp LANGUAGE sql STABLE AS $$SELECT CAST(now() AT TIME ZONE 'UTC' AS timestamp)$$;
CREATE OR REPLACE FUNCTION sysutcdatetime() RETURNS timestamp LANGUAGE sql STABLE AS $$SELECT CAST(now() AT TIME ZONE 'UTC' AS timestamp)$$;
CREATE OR REPLACE FUNCTION newid() RETURNS uuid LANGUAGE sql VOLATILE AS 'SELECT gen_random_uuid()';
CREATE OR REPLACE FUNCTION round(double precision, integer) RETURNS double precision LANGUAGE sql IMMUTABLE AS 'SELECT CAST(round(CAST($1 AS numeric), $2) AS double precision)';
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;
CREATE OR REPLACE FUNCTION _tds_v1() RETURNS integer LANGUAGE sql AS 'SELECT 1';
";
}

/// <summary>Writes a PostgreSQL result as COLMETADATA + ROW tokens.</summary>
public static class Results
{
  enum C { I2, I4, I8, Bit, F4, F8, Dec, Dt, Dto, Date, Time, Guid, Bin, Str }

  public static long Write(NpgsqlDataReader rd, W w, List<Tok> names)
  {
    int n = rd.FieldCount;
    var kinds = new C[n]; var prec = new int[n]; var scale = new int[n]; var cols = new string[n];
    var orig = new Dictionary<string, string>();
    if (names != null) foreach (var t in names) if (t.IsName) orig.TryAdd(t.T.ToLowerInvariant(), t.T);
    for (int i = 0; i < n; i++)
    {
      var nm = rd.GetName(i);
      cols[i] = nm == "?column?" ? "" : orig.TryGetValue(nm, out var o) ? o : nm;
      var tn = rd.GetDataTypeName(i);
      string bt = tn.Split('(')[0].Trim();
      kinds[i] = bt switch
      {
        "smallint" => C.I2, "integer" => C.I4, "bigint" => C.I8, "boolean" => C.Bit, "real" => C.F4, "double precision" => C.F8,
        "numeric" or "money" => C.Dec, "timestamp without time zone" or "timestamp" => C.Dt, "timestamp with time zone" => C.Dto,
        "date" => C.Date, "time without time zone" or "interval" => C.Time, "uuid" => C.Guid, "bytea" => C.Bin, _ => C.Str
      };
      if (tn.StartsWith("timestamp(")) kinds[i] = tn.Contains("with time zone") && !tn.Contains("without") ? C.Dto : C.Dt;
      if (kinds[i] == C.Dec)
      {
        // Numeric columns without a declared type get precision 38 and a scale taken from the
        // data, capped at 28, where SQL Server reports the declared precision and scale.
        prec[i] = 38; scale[i] = -1;
        var m = System.Text.RegularExpressions.Regex.Match(tn, @"\((\d+),(\d+)\)");
        if (m.Success) { prec[i] = int.Parse(m.Groups[1].Value); scale[i] = int.Parse(m.Groups[2].Value); }
      }
    }
    // Every row is read into memory before the first token is written, because a numeric column
    // without declared scale is sent with the largest scale found in its values; SQL Server
    // streams rows as they are produced.
    var rows = new List<object[]>();
    while (rd.Read())
    {
      var v = new object[n];
      for (int i = 0; i < n; i++)
      {
        if (rd.IsDBNull(i)) continue;
        v[i] = kinds[i] switch
        {
          C.Date => rd.GetFieldValue<DateTime>(i),
          C.Dt => rd.GetFieldValue<DateTime>(i),
          C.Dto => rd.GetFieldValue<DateTimeOffset>(i),
          C.Time => rd.GetFieldValue<TimeSpan>(i),
          C.Dec => rd.GetFieldValue<decimal>(i),
          C.Str => Str(rd, i),
          _ => rd.GetValue(i)
        };
      }
      rows.Add(v);
    }
    for (int i = 0; i < n; i++)
      if (kinds[i] == C.Dec && scale[i] < 0)
        scale[i] = Math.Min(28, rows.Select(r => r[i] is decimal d ? (decimal.GetBits(d)[3] >> 16) & 0xFF : 0).DefaultIfEmpty(0).Max());

    w.B(0x81); w.U16(n);
    for (int i = 0; i < n; i++)
    {
      w.I32(0); w.U16(0x01 | 0x08);
      switch (kinds[i])
      {
        case C.I2: w.B(0x26); w.B(2); break;
        case C.I4: w.B(0x26); w.B(4); break;
        case C.I8: w.B(0x26); w.B(8); break;
        case C.Bit: w.B(0x68); w.B(1); break;
        case C.F4: w.B(0x6D); w.B(4); break;
        case C.F8: w.B(0x6D); w.B(8); break;
        case C.Dec: w.B(0x6C); w.B(17); w.B((byte)prec[i]); w.B((byte)scale[i]); break;
        case C.Dt: w.B(0x2A); w.B(7); break;
        case C.Dto: w.B(0x2B); w.B(7); break;
        case C.Date: w.B(0x28); break;
        case C.Time: w.B(0x29); w.B(7); break;
        case C.Guid: w.B(0x24); w.B(16); break;
        case C.Bin: w.B(0xA5); w.U16(0xFFFF); break;
        // Every text column is sent as nvarchar(max) with one fixed collation and every bytea as
        // varbinary(max), whatever length PostgreSQL declares, whereas SQL Server reports each
        // column's declared type and length.
        default: w.B(0xE7); w.U16(0xFFFF); w.Raw(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
      }
      w.BVar(cols[i].Length > 128 ? cols[i].Substring(0, 128) : cols[i]);
    }
    foreach (var r in rows)
    {
      w.B(0xD1);
      for (int i = 0; i < n; i++) Value(w, kinds[i], scale[i], r[i]);
    }
    return rows.Count;
  }

  static object Str(NpgsqlDataReader rd, int i)
  {
    try { var v = rd.GetValue(i); return v is string s ? s : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture); }
    catch { return rd.GetFieldValue<string>(i); }
  }

  static readonly DateTime D0001 = new(1, 1, 1);

  static void Time(W w, TimeSpan t)
  {
    long v = t.Ticks;
    for (int k = 0; k < 5; k++) { w.B((byte)v); v >>= 8; }
  }

  static void DateBytes(W w, DateTime d) { int days = (int)(d.Date - D0001).TotalDays; w.B((byte)days); w.B((byte)(days >> 8)); w.B((byte)(days >> 16)); }

  static void Plp(W w, byte[] b)
  {
    w.I64(b.Length);
    if (b.Length > 0) { w.I32(b.Length); w.Raw(b); }
    w.I32(0);
  }

  static void Value(W w, C k, int scale, object v)
  {
    if (v == null)
    {
      if (k is C.Bin or C.Str) w.I64(-1); else w.B(0);
      return;
    }
    switch (k)
    {
      case C.I2: w.B(2); w.U16(Convert.ToInt16(v)); break;
      case C.I4: w.B(4); w.I32(Convert.ToInt32(v)); break;
      case C.I8: w.B(8); w.I64(Convert.ToInt64(v)); break;
      case C.Bit: w.B(1); w.B((bool)v ? (byte)1 : (byte)0); break;
      case C.F4: w.B(4); w.Raw(BitConverter.GetBytes(Convert.ToSingle(v))); break;
      case C.F8: w.B(8); w.Raw(BitConverter.GetBytes(Convert.ToDouble(v))); break;
      case C.Dec:
        {
          var d = (decimal)v; var bits = decimal.GetBits(d); int s = (bits[3] >> 16) & 0xFF;
          var mag = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64);
          if (scale >= s) mag *= BigInteger.Pow(10, scale - s);
          else { var p = BigInteger.Pow(10, s - scale); mag = (mag + p / 2) / p; }
          w.B(17); w.B(d < 0 ? (byte)0 : (byte)1);
          var b = mag.ToByteArray(isUnsigned: true); var o = new byte[16]; Array.Copy(b, o, Math.Min(16, b.Length)); w.Raw(o);
          break;
        }
      case C.Dt:
        {
          var d = (DateTime)v; w.B(8); Time(w, d.TimeOfDay); DateBytes(w, d); break;
        }
      case C.Dto:
        {
          var d = (DateTimeOffset)v; var u = d.UtcDateTime; w.B(10); Time(w, u.TimeOfDay); DateBytes(w, u); w.U16((int)d.Offset.TotalMinutes); break;
        }
      case C.Date: w.B(3); DateBytes(w, (DateTime)v); break;
      case C.Time: { var t = (TimeSpan)v; if (t < TimeSpan.Zero || t.TotalDays >= 1) t = new TimeSpan(t.Ticks % TimeSpan.TicksPerDay); w.B(5); Time(w, t); break; }
      case C.Guid: w.B(16); w.Raw(((Guid)v).ToByteArray()); break;
      case C.Bin: Plp(w, (byte[])v); break;
      default: Plp(w, Encoding.Unicode.GetBytes(v.ToString())); break;
    }
  }
}
