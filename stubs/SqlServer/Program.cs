// Stand-in for SQL Server, for running VersionLog where no SQL Server can be had. It speaks TDS
// 7.4 to the real SqlClient on a loopback port and keeps one SQLite file per database in a folder;
// storage and queries are handed on to SQLite, and the T-SQL that VersionLog sends is translated
// to SQLite's dialect (see TSql.cs). It takes what the project sends and nothing beyond.
// Usage: dotnet run --project stubs/SqlServer -- PORT DATAFOLDER
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Catalog.Init(args[1]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:" + args[0] + ", data in " + Catalog.Folder);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>A column or parameter type as it goes over the wire.</summary>
    public sealed class SqlType
    {
        public byte Kind; // 0x26 int, 0x68 bit, 0x6A decimal, 0x6D float, 0x6F datetime, 0xE7 nvarchar, 0xA5 varbinary
        public int Size;
        public byte Precision, Scale;

        /// <summary>The wire type of a declared T-SQL (or SQLite) type name, e.g. DECIMAL_18_0, SMALLINT.</summary>
        public static SqlType FromDeclared(string name)
        {
            string n = (name ?? string.Empty).ToUpperInvariant();
            if (n.StartsWith("DECIMAL") || n.StartsWith("NUMERIC"))
            {
                string[] ps = n.Split('_');
                return new SqlType { Kind = 0x6A, Size = 17, Precision = ps.Length > 1 ? byte.Parse(ps[1]) : (byte)18, Scale = ps.Length > 2 ? byte.Parse(ps[2]) : (byte)0 };
            }
            switch (n)
            {
                case "BIT": return new SqlType { Kind = 0x68, Size = 1 };
                case "TINYINT": return new SqlType { Kind = 0x26, Size = 1 };
                case "SMALLINT": return new SqlType { Kind = 0x26, Size = 2 };
                case "INT": return new SqlType { Kind = 0x26, Size = 4 };
                case "BIGINT": case "INTEGER": return new SqlType { Kind = 0x26, Size = 8 };
                case "FLOAT": case "REAL": return new SqlType { Kind = 0x6D, Size = 8 };
                case "DATETIME": case "DATETIME2": case "SMALLDATETIME": case "DATE": return new SqlType { Kind = 0x6F, Size = 8 };
                case "VARBINARY": case "BINARY": case "IMAGE": case "BLOB": return new SqlType { Kind = 0xA5, Size = 8000 };
                default: return new SqlType { Kind = 0xE7, Size = 8000 };
            }
        }

        /// <summary>The wire type of a value that SQLite gives without a declared type.</summary>
        public static SqlType FromValue(object value)
        {
            if (value is long) return FromDeclared("BIGINT");
            if (value is double) return FromDeclared("FLOAT");
            if (value is byte[]) return FromDeclared("VARBINARY");
            return FromDeclared("NVARCHAR");
        }
    }

    /// <summary>Reads the little-endian fields of a TDS message.</summary>
    public sealed class TdsReader
    {
        private readonly byte[] b;
        public int Pos;

        public TdsReader(byte[] data, int pos = 0) { b = data; Pos = pos; }
        public int Length => b.Length;
        public byte U8() => b[Pos++];
        public ushort U16() { ushort v = BitConverter.ToUInt16(b, Pos); Pos += 2; return v; }
        public uint U32() { uint v = BitConverter.ToUInt32(b, Pos); Pos += 4; return v; }
        public ulong U64() { ulong v = BitConverter.ToUInt64(b, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { byte[] r = new byte[n]; Array.Copy(b, Pos, r, 0, n); Pos += n; return r; }
        public string Chars(int n) { string s = Encoding.Unicode.GetString(b, Pos, n * 2); Pos += n * 2; return s; }
        public string BVarChar() => Chars(U8());

        /// <summary>TYPE_INFO of a parameter or TVP column.</summary>
        public SqlType TypeInfo()
        {
            SqlType t = new SqlType { Kind = U8() };
            switch (t.Kind)
            {
                case 0x26: case 0x68: case 0x6F: t.Size = U8(); break;
                case 0x6A: case 0x6C: t.Size = U8(); t.Precision = U8(); t.Scale = U8(); break;
                case 0x2A: t.Scale = U8(); break;
                case 0xE7: t.Size = U16(); Pos += 5; break;
                // Parameter types other than these end the whole session, because Run catches the
                // exception and closes the connection. SQL Server accepts every TDS type.
                default: throw new NotSupportedException("TDS type 0x" + t.Kind.ToString("X2"));
            }
            return t;
        }

        /// <summary>A value of the given TYPE_INFO; DBNull for NULL.</summary>
        public object Value(SqlType t)
        {
            int len;
            if (t.Kind == 0xE7)
            {
                byte[] data = t.Size == 0xFFFF ? Plp() : (len = U16()) == 0xFFFF ? null : Bytes(len);
                return data == null ? DBNull.Value : Encoding.Unicode.GetString(data);
            }
            if ((len = U8()) == 0) return DBNull.Value;
            int start = Pos;
            Pos += len;
            switch (t.Kind)
            {
                case 0x68: return b[start] != 0;
                case 0x26:
                    return len == 1 ? b[start] : len == 2 ? BitConverter.ToInt16(b, start) : len == 4 ? BitConverter.ToInt32(b, start) : BitConverter.ToInt64(b, start);
                case 0x6F:
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, start)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, start + 4) / 0.3));
                case 0x2A:
                    long units = 0;
                    for (int i = len - 4; i >= 0; i--) units = units * 256 + b[start + i];
                    int days = b[start + len - 3] | b[start + len - 2] << 8 | b[start + len - 1] << 16;
                    return new DateTime(1, 1, 1).AddDays(days).AddTicks(units * (long)Math.Pow(10, 7 - t.Scale));
                default:
                    byte[] mag = new byte[len];
                    Array.Copy(b, start + 1, mag, 0, len - 1);
                    decimal d = (decimal)new System.Numerics.BigInteger(mag);
                    for (int i = 0; i < t.Scale; i++) d /= 10;
                    return b[start] == 1 ? d : -d;
            }
        }

        private byte[] Plp()
        {
            if (U64() == ulong.MaxValue) return null;
            MemoryStream ms = new MemoryStream();
            for (uint n = U32(); n > 0; n = U32()) ms.Write(Bytes((int)n));
            return ms.ToArray();
        }

        /// <summary>A table-valued parameter (after its type byte): its rows, columns by position.</summary>
        public List<object[]> Tvp()
        {
            BVarChar(); BVarChar(); BVarChar();
            List<object[]> rows = new List<object[]>();
            ushort count = U16();
            List<SqlType> cols = new List<SqlType>();
            List<bool> isDefault = new List<bool>();
            for (int i = 0; count != 0xFFFF && i < count; i++)
            {
                U32();
                isDefault.Add((U16() & 0x200) != 0);
                cols.Add(TypeInfo());
                BVarChar();
            }
            for (byte token = U8(); token != 0; token = U8())
            {
                int n = U16();
                Pos += n * (token == 0x10 ? 3 : 2);
            }
            while (U8() == 1)
            {
                object[] row = new object[cols.Count];
                for (int i = 0; i < cols.Count; i++) row[i] = isDefault[i] ? DBNull.Value : Value(cols[i]);
                rows.Add(row);
            }
            return rows;
        }
    }

    /// <summary>Builds the tokens of a tabular result.</summary>
    public sealed class TdsWriter
    {
        public readonly MemoryStream Ms = new MemoryStream();
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public void U8(int v) => Ms.WriteByte((byte)v);
        public void U16(int v) => Ms.Write(BitConverter.GetBytes((ushort)v));
        public void U32(uint v) => Ms.Write(BitConverter.GetBytes(v));
        public void U64(long v) => Ms.Write(BitConverter.GetBytes(v));
        public void Chars(string s) => Ms.Write(Encoding.Unicode.GetBytes(s));
        public void BVarChar(string s) { U8(s.Length); Chars(s); }
        public void UsVarChar(string s) { U16(s.Length); Chars(s); }

        public void Done(int token, int status, long count)
        {
            U8(token); U16(status); U16(0); U64(count);
        }

        /// <summary>ENVCHANGE; both values carry their own length prefix.</summary>
        public void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            U8(0xE3); U16(1 + newValue.Length + oldValue.Length); U8(type);
            Ms.Write(newValue); Ms.Write(oldValue);
        }

        public void Error(int number, string message, string proc)
        {
            TdsWriter w = new TdsWriter();
            w.U32((uint)number); w.U8(1); w.U8(16); w.UsVarChar(message); w.BVarChar("SqlServerStandIn"); w.BVarChar(proc ?? string.Empty); w.U32(1);
            byte[] body = w.Ms.ToArray();
            U8(0xAA); U16(body.Length); Ms.Write(body);
        }

        public void TypeInfo(SqlType t)
        {
            U8(t.Kind);
            switch (t.Kind)
            {
                case 0x6A: U8(17); U8(t.Precision); U8(t.Scale); break;
                case 0xE7: U16(8000); Ms.Write(Collation); break;
                case 0xA5: U16(8000); break;
                default: U8(t.Size); break;
            }
        }

        public void ColMetaData(IList<string> names, IList<SqlType> types)
        {
            U8(0x81); U16(names.Count);
            for (int i = 0; i < names.Count; i++)
            {
                U32(0); U16(0x09); TypeInfo(types[i]); BVarChar(names[i]);
            }
        }

        public void Row(object[] values, IList<SqlType> types)
        {
            U8(0xD1);
            for (int i = 0; i < values.Length; i++) Value(types[i], values[i]);
        }

        public void Value(SqlType t, object v)
        {
            bool isNull = v == null || v is DBNull;
            if (t.Kind == 0xE7 || t.Kind == 0xA5)
            {
                if (isNull) { U16(0xFFFF); return; }
                byte[] data = t.Kind == 0xA5 ? (byte[])v : Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                U16(data.Length); Ms.Write(data);
                return;
            }
            if (isNull) { U8(0); return; }
            switch (t.Kind)
            {
                case 0x26:
                    long l = Convert.ToInt64(v);
                    U8(t.Size); Ms.Write(BitConverter.GetBytes(l), 0, t.Size);
                    break;
                case 0x68: U8(1); U8(Convert.ToInt64(v is string s ? (bool.TryParse(s, out bool bv) ? (bv ? 1 : 0) : long.Parse(s)) : v) != 0 ? 1 : 0); break;
                case 0x6D: U8(8); Ms.Write(BitConverter.GetBytes(Convert.ToDouble(v))); break;
                case 0x6F:
                    DateTime dt = v is DateTime d0 ? d0 : DateTime.Parse(Convert.ToString(v), System.Globalization.CultureInfo.InvariantCulture);
                    U8(8); U32((uint)(dt.Date - new DateTime(1900, 1, 1)).Days); U32((uint)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                case 0x6A:
                    decimal dec = Math.Round(Convert.ToDecimal(v, System.Globalization.CultureInfo.InvariantCulture), t.Scale);
                    for (int i = 0; i < t.Scale; i++) dec *= 10;
                    byte[] mag = new System.Numerics.BigInteger(Math.Abs(decimal.Truncate(dec))).ToByteArray();
                    U8(17); U8(dec < 0 ? 0 : 1);
                    byte[] sixteen = new byte[16];
                    Array.Copy(mag, sixteen, Math.Min(mag.Length, 16));
                    Ms.Write(sixteen);
                    break;
            }
        }
    }

    /// <summary>One client connection: the TDS messages and the SQLite connection behind them.</summary>
    public sealed class Session
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private TSql sql;
        private long transactionId;

        public Session(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type, status;
                    byte[] message = ReadMessage(out type, out status);
                    if (message == null) break;
                    if ((status & 0x08) != 0 && sql != null) sql.Reset();
                    TdsWriter w = new TdsWriter();
                    switch (type)
                    {
                        case 0x12: PreLogin(w); break;
                        case 0x10: if (!Login(message, w)) { Send(w); return; } break;
                        case 0x01: Batch(message, w); break;
                        case 0x03: Rpc(message, w); break;
                        case 0x0E: Transaction(message, w); break;
                        case 0x06: w.Done(0xFD, 0x20, 0); break;
                        default: throw new NotSupportedException("TDS message type " + type);
                    }
                    Send(w);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Session ended: " + ex.Message);
            }
            finally
            {
                sql?.Dispose();
                client.Close();
            }
        }

        private byte[] ReadMessage(out byte type, out byte status)
        {
            MemoryStream ms = new MemoryStream();
            type = 0;
            status = 0;
            byte[] header = new byte[8];
            for (bool first = true; ; first = false)
            {
                if (!ReadFull(header)) return null;
                if (first) { type = header[0]; status = header[1]; }
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFull(body)) return null;
                ms.Write(body);
                if ((header[1] & 0x01) != 0) return ms.ToArray();
            }
        }

        private bool ReadFull(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
            }
            return true;
        }

        private void Send(TdsWriter w)
        {
            byte[] data = w.Ms.ToArray();
            // Packets are always cut at 4096 bytes, whatever packet size the login asked for. SQL
            // Server splits replies at the negotiated size.
            const int max = 4096 - 8;
            int offset = 0;
            byte packet = 1;
            do
            {
                int n = Math.Min(max, data.Length - offset);
                bool last = offset + n >= data.Length;
                byte[] p = new byte[n + 8];
                p[0] = 0x04; p[1] = (byte)(last ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = packet++;
                Array.Copy(data, offset, p, 8, n);
                stream.Write(p, 0, p.Length);
                offset += n;
            } while (offset < data.Length);
        }

        /// <summary>
        /// The client's PRELOGIN options are never read: every client gets the same fixed answer,
        /// whereas SQL Server answers according to what the client offers.
        /// </summary>
        private static void PreLogin(TdsWriter w)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off), terminator.
            byte[] options = { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF };
            w.Ms.Write(options);
            w.Ms.Write(new byte[] { 15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 });
        }

        private bool Login(byte[] m, TdsWriter w)
        {
            // Only the database name is taken from the LOGIN7 record. User name and password are
            // not checked, so any login to a database the catalog knows succeeds, unlike SQL
            // Server, which authenticates the login.
            TdsReader r = new TdsReader(m, 68);
            int offset = r.U16(), length = r.U16();
            string database = new TdsReader(m, offset).Chars(length);
            if (database.Length == 0) database = "master";
            string file = Catalog.FileOf(database);
            if (file == null)
            {
                w.Error(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.", null);
                w.Done(0xFD, 0x02, 0);
                return false;
            }
            sql = new TSql(database, file);
            w.EnvChange(1, Encoding.Unicode.GetBytes(database).Prepend((byte)database.Length), Encoding.Unicode.GetBytes("master").Prepend(6));
            w.EnvChange(7, TdsWriter.Collation.Prepend(5), new byte[] { 0 });
            TdsWriter ack = new TdsWriter();
            ack.U8(1); ack.Ms.Write(new byte[] { 0x74, 0, 0, 4 }); ack.BVarChar("SqlServerStandIn"); ack.Ms.Write(new byte[] { 15, 0, 7, 0xD0 });
            byte[] body = ack.Ms.ToArray();
            w.U8(0xAD); w.U16(body.Length); w.Ms.Write(body);
            w.Done(0xFD, 0, 0);
            return true;
        }

        private static int SkipHeaders(byte[] m) => (int)BitConverter.ToUInt32(m, 0);

        private void Batch(byte[] m, TdsWriter w)
        {
            int start = SkipHeaders(m);
            string text = Encoding.Unicode.GetString(m, start, m.Length - start);
            sql.RunBatch(text, w);
        }

        private void Rpc(byte[] m, TdsWriter w)
        {
            TdsReader r = new TdsReader(m, SkipHeaders(m));
            ushort nameLength = r.U16();
            // Of the procedures called by number, only 10 is named (sp_executesql); every other
            // number becomes "?". The option flags read next are ignored.
            string name = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Chars(nameLength);
            r.U16();
            List<TSql.Param> parameters = new List<TSql.Param>();
            while (r.Pos < r.Length && m[r.Pos] != 0xFF)
            {
                TSql.Param p = new TSql.Param { Name = r.BVarChar(), Status = r.U8() };
                if (m[r.Pos] == 0xF3)
                {
                    r.Pos++;
                    p.Rows = r.Tvp();
                }
                else
                {
                    p.Type = r.TypeInfo();
                    p.Value = r.Value(p.Type);
                }
                parameters.Add(p);
            }
            sql.RunProcedure(name, parameters, w);
        }

        private void Transaction(byte[] m, TdsWriter w)
        {
            TdsReader r = new TdsReader(m, SkipHeaders(m));
            byte[] id = BitConverter.GetBytes(transactionId);
            // Only begin, commit and rollback requests act. Any other transaction-manager request
            // gets a bare DONE with nothing done, and a commit or rollback that asks to begin a
            // new transaction does not begin one, unlike SQL Server.
            switch (r.U16())
            {
                case 5:
                    sql.Begin();
                    id = BitConverter.GetBytes(++transactionId);
                    w.EnvChange(8, id.Prepend(8), new byte[] { 0 });
                    break;
                case 7:
                    sql.Commit();
                    w.EnvChange(9, new byte[] { 0 }, id.Prepend(8));
                    break;
                case 8:
                    sql.Rollback();
                    w.EnvChange(10, new byte[] { 0 }, id.Prepend(8));
                    break;
            }
            w.Done(0xFD, 0, 0);
        }
    }

    internal static class Bytes
    {
        public static byte[] Prepend(this byte[] data, byte first)
        {
            byte[] r = new byte[data.Length + 1];
            r[0] = first;
            Array.Copy(data, 0, r, 1, data.Length);
            return r;
        }
    }
}
