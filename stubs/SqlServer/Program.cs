// Stand-in for Microsoft SQL Server used by the tests and the example: it speaks TDS 7.4 to
// System.Data.SqlClient and hands the work on to PostgreSQL. This file: listener, TDS framing,
// token writing and the decoding of RPC parameter values.
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

public static class Program
{
  public static string PgBase = "";
  public static bool Log = Environment.GetEnvironmentVariable("SQLSTANDIN_LOG") == "1";

  public static void Main(string[] args)
  {
    int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
    PgBase = args.Length > 1 ? args[1] : "Host=127.0.0.1;Port=5433;Username=postgres";
    try { Session.Open("template1").Dispose(); } catch (Exception e) { Console.WriteLine("template1: " + e.Message); }
    var l = new TcpListener(IPAddress.Loopback, port);
    l.Start();
    Console.WriteLine($"listening on 127.0.0.1:{port}");
    while (true)
    {
      var c = l.AcceptTcpClient();
      c.NoDelay = true;
      new Thread(() => { try { new Session(c).Run(); } catch (Exception e) { if (Log) Console.WriteLine(e); } finally { c.Close(); } }) { IsBackground = true }.Start();
    }
  }

  public static void Trace(string s) { if (Log) Console.WriteLine(s); }
}

/// <summary>Reads TDS messages (possibly split over packets) and writes responses as packets.</summary>
public sealed class Tds
{
  readonly Stream s;
  public int PacketSize = 4096;
  public byte LastStatus;
  public Tds(Stream s) { this.s = s; }

  void Fill(byte[] b, int n)
  {
    int o = 0;
    while (o < n) { int r = s.Read(b, o, n - o); if (r <= 0) throw new EndOfStreamException(); o += r; }
  }

  public (byte type, byte[] data) ReadMessage()
  {
    var ms = new MemoryStream();
    var h = new byte[8];
    byte type = 0; bool first = true;
    while (true)
    {
      Fill(h, 8);
      if (first) { type = h[0]; LastStatus = h[1]; first = false; }
      int len = (h[2] << 8) | h[3];
      var b = new byte[len - 8];
      Fill(b, b.Length);
      ms.Write(b);
      if ((h[1] & 1) != 0) break;
    }
    return (type, ms.ToArray());
  }

  public void Send(byte type, byte[] data)
  {
    int max = PacketSize - 8, o = 0; byte id = 1;
    do
    {
      int n = Math.Min(max, data.Length - o);
      var p = new byte[n + 8];
      p[0] = type; p[1] = (byte)(o + n >= data.Length ? 1 : 0);
      // The SPID bytes of the packet header stay zero, whereas SQL Server fills them with the
      // session's process id.
      p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = id++;
      Array.Copy(data, o, p, 8, n);
      s.Write(p);
      o += n;
    } while (o < data.Length);
    s.Flush();
  }
}

/// <summary>Little-endian token writer.</summary>
public sealed class W
{
  public readonly MemoryStream M = new();
  public void B(byte v) => M.WriteByte(v);
  public void U16(int v) { B((byte)v); B((byte)(v >> 8)); }
  public void I32(int v) => M.Write(BitConverter.GetBytes(v));
  public void I64(long v) => M.Write(BitConverter.GetBytes(v));
  public void Raw(byte[] b) => M.Write(b);
  public void BVar(string v) { v ??= ""; B((byte)v.Length); Raw(Encoding.Unicode.GetBytes(v)); }
  public void UsVar(string v) { v ??= ""; U16(v.Length); Raw(Encoding.Unicode.GetBytes(v)); }
  public byte[] ToArray() => M.ToArray();

  public void Done(byte token, int status, int cmd, long rows) { B(token); U16(status); U16(cmd); I64(rows); }

  public void EnvChange(byte type, byte[] newV, byte[] oldV)
  {
    B(0xE3); U16(1 + 1 + newV.Length + 1 + oldV.Length); B(type);
    B((byte)newV.Length); Raw(newV); B((byte)oldV.Length); Raw(oldV);
  }

  public void EnvChangeStr(byte type, string newV, string oldV)
  {
    var n = Encoding.Unicode.GetBytes(newV); var o = Encoding.Unicode.GetBytes(oldV);
    B(0xE3); U16(1 + 1 + n.Length + 1 + o.Length); B(type);
    B((byte)newV.Length); Raw(n); B((byte)oldV.Length); Raw(o);
  }

  public void Error(int number, byte state, byte cls, string msg, bool info = false)
  {
    if (msg.Length > 4000) msg = msg.Substring(0, 4000);
    var srv = "standin";
    B(info ? (byte)0xAB : (byte)0xAA);
    U16(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + srv.Length * 2 + 1 + 4);
    I32(number); B(state); B(cls); UsVar(msg); BVar(srv); BVar(""); I32(1);
  }
}

/// <summary>Reads values of RPC parameters.</summary>
public sealed class R
{
  public readonly byte[] D; public int P;
  public R(byte[] d, int p = 0) { D = d; P = p; }
  public bool End => P >= D.Length;
  public byte B() => D[P++];
  public int U16() { int v = D[P] | (D[P + 1] << 8); P += 2; return v; }
  public int I32() { int v = BitConverter.ToInt32(D, P); P += 4; return v; }
  public long I64() { long v = BitConverter.ToInt64(D, P); P += 8; return v; }
  public byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(D, P, b, 0, n); P += n; return b; }
  public string BVar() { int n = B(); var s = Encoding.Unicode.GetString(D, P, n * 2); P += n * 2; return s; }
  public string UsVar() { int n = U16(); var s = Encoding.Unicode.GetString(D, P, n * 2); P += n * 2; return s; }

  byte[] Plp()
  {
    ulong total = (ulong)I64();
    if (total == 0xFFFFFFFFFFFFFFFF) return null;
    var ms = new MemoryStream();
    while (true) { int n = I32(); if (n == 0) break; ms.Write(D, P, n); P += n; }
    return ms.ToArray();
  }

  static readonly DateTime D1900 = new(1900, 1, 1), D0001 = new(1, 1, 1);

  static decimal Dec(byte[] b, int scale)
  {
    var mag = new BigInteger(b.AsSpan(1), isUnsigned: true);
    var d = (decimal)mag;
    for (int i = 0; i < scale; i++) d /= 10;
    return b[0] == 1 ? d : -d;
  }

  static TimeSpan Time(byte[] b, int scale, int len)
  {
    long v = 0;
    for (int i = len - 1; i >= 0; i--) v = (v << 8) | b[i];
    for (int i = scale; i < 7; i++) v *= 10;
    return new TimeSpan(v);
  }

  static DateTime Date(byte[] b, int o) => D0001.AddDays(b[o] | (b[o + 1] << 8) | (b[o + 2] << 16));

  /// <summary>Reads TYPE_INFO plus value; returns (sql type name, value or DBNull).</summary>
  public (string type, object val) TypeAndValue()
  {
    byte t = B();
    switch (t)
    {
      case 0x1F: return ("null", DBNull.Value);
      case 0x30: return ("tinyint", (short)B());
      case 0x32: return ("bit", B() != 0);
      case 0x34: return ("smallint", (short)U16());
      case 0x38: return ("int", I32());
      case 0x7F: return ("bigint", I64());
      case 0x3B: { var v = BitConverter.ToSingle(D, P); P += 4; return ("real", v); }
      case 0x3E: { var v = BitConverter.ToDouble(D, P); P += 8; return ("float", v); }
      case 0x3D: { int d = I32(); uint tk = (uint)I32(); return ("datetime", D1900.AddDays(d).AddTicks((long)Math.Round(tk * 100000m / 3m))); }
      case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
        {
          B(); int n = B();
          string name = t switch { 0x26 => "int", 0x68 => "bit", 0x6D => "float", 0x6E => "money", 0x6F => "datetime", _ => "uniqueidentifier" };
          if (n == 0) return (name, DBNull.Value);
          var b = Bytes(n);
          object v = t switch
          {
            0x26 => n == 1 ? (object)(short)b[0] : n == 2 ? BitConverter.ToInt16(b) : n == 4 ? BitConverter.ToInt32(b) : BitConverter.ToInt64(b),
            0x68 => b[0] != 0,
            0x6D => n == 4 ? (double)BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
            0x6E => n == 4 ? BitConverter.ToInt32(b) / 10000m : (((long)BitConverter.ToInt32(b) << 32) | (uint)BitConverter.ToInt32(b, 4)) / 10000m,
            0x6F => n == 4 ? D1900.AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                   : D1900.AddDays(BitConverter.ToInt32(b)).AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * 100000m / 3m)),
            _ => new Guid(b)
          };
          if (t == 0x26) name = n == 1 ? "tinyint" : n == 2 ? "smallint" : n == 4 ? "int" : "bigint";
          if (t == 0x6D && n == 4) name = "real";
          return (name, v);
        }
      case 0x6A: case 0x6C:
        {
          B(); int prec = B(), scale = B(); int n = B();
          if (n == 0) return ($"decimal({prec},{scale})", DBNull.Value);
          return ($"decimal({prec},{scale})", Dec(Bytes(n), scale));
        }
      case 0x28: { int n = B(); return ("date", n == 0 ? DBNull.Value : Date(Bytes(n), 0)); }
      case 0x29: case 0x2A: case 0x2B:
        {
          int scale = B(); int n = B();
          string name = t == 0x29 ? "time" : t == 0x2A ? "datetime2" : "datetimeoffset";
          if (n == 0) return (name, DBNull.Value);
          var b = Bytes(n);
          int tl = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
          var time = Time(b, scale, tl);
          if (t == 0x29) return (name, time);
          var dt = Date(b, tl).Add(time);
          if (t == 0x2A) return (name, dt);
          short off = BitConverter.ToInt16(b, tl + 3);
          return (name, new DateTimeOffset(DateTime.SpecifyKind(dt, DateTimeKind.Utc)).ToOffset(TimeSpan.FromMinutes(off)));
        }
      case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
        {
          int max = U16();
          bool bin = t == 0xA5 || t == 0xAD, uni = t == 0xE7 || t == 0xEF;
          if (!bin) P += 5;
          byte[] b;
          if (max == 0xFFFF) b = Plp();
          else { int n = U16(); b = n == 0xFFFF ? null : Bytes(n); }
          string name = bin ? "varbinary" : uni ? "nvarchar" : "varchar";
          if (b == null) return (name, DBNull.Value);
          if (bin) return (name, b);
          // Non-Unicode text is decoded as Latin-1 whatever collation the TYPE_INFO carried, since
          // the collation bytes are skipped above; SQL Server uses the collation's code page.
          return (name, uni ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b));
        }
      case 0x23: case 0x63: case 0x22:
        {
          I32(); if (t != 0x22) P += 5;
          int n = I32();
          string name = t == 0x22 ? "varbinary" : t == 0x63 ? "nvarchar" : "varchar";
          if (n == -1) return (name, DBNull.Value);
          var b = Bytes(n);
          if (t == 0x22) return (name, b);
          return (name, t == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b));
        }
      case 0xF1:
        {
          if (B() != 0) { BVar(); BVar(); UsVar(); }
          var b = Plp();
          return ("xml", b == null ? DBNull.Value : Encoding.Unicode.GetString(b));
        }
      // Other types, such as sql_variant or table-valued parameters, raise NotSupportedException
      // here, while SQL Server accepts them.
      default: throw new NotSupportedException($"parameter type 0x{t:X2}");
    }
  }
}
