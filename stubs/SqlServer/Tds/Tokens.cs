// Stand-in for Microsoft SQL Server (development and tests only): the server's response tokens
// (MS-TDS 2.2.7): LOGINACK, ENVCHANGE, COLMETADATA, ROW, DONE*, RETURNSTATUS, RETURNVALUE, ERROR/INFO.
namespace SqlServerStandIn.Tds;

internal static class Tokens
{
    public const ushort DoneFinal = 0x00, DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
    public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3;
    public const byte EnvDatabase = 1, EnvPacketSize = 4, EnvCollation = 7,
        EnvBeginTran = 8, EnvCommitTran = 9, EnvRollbackTran = 10, EnvResetAck = 18;
    public const string ServerName = "STANDIN";

    public static void LoginAck(TdsWriter w)
    {
        w.U8(0xAD);
        int len = w.BeginLength();
        w.U8(1);                              // interface: SQL_TSQL
        w.Bytes([0x74, 0x00, 0x00, 0x04]);    // TDS 7.4
        w.BVarChar("Microsoft SQL Server");
        w.Bytes([16, 0, 0x03, 0xE8]);         // version 16.0.1000
        w.EndLength(len);
    }

    public static void EnvChange(TdsWriter w, byte type, string newValue, string oldValue)
    {
        w.U8(0xE3);
        int len = w.BeginLength();
        w.U8(type); w.BVarChar(newValue); w.BVarChar(oldValue);
        w.EndLength(len);
    }

    public static void EnvChangeBytes(TdsWriter w, byte type, ReadOnlySpan<byte> newValue, ReadOnlySpan<byte> oldValue)
    {
        w.U8(0xE3);
        int len = w.BeginLength();
        w.U8(type); w.BVarByte(newValue); w.BVarByte(oldValue);
        w.EndLength(len);
    }

    public static void DoneToken(TdsWriter w, byte token, ushort status, ushort curCmd, long rowCount)
    {
        w.U8(token); w.U16(status); w.U16(curCmd); w.I64(rowCount);
    }

    public static void Message(TdsWriter w, Message m)
    {
        w.U8(m.Class > 10 ? (byte)0xAA : (byte)0xAB);
        int len = w.BeginLength();
        w.I32(m.Number); w.U8(m.State); w.U8(m.Class);
        w.UsVarChar(m.Text);
        w.BVarChar(ServerName);
        w.BVarChar(m.ProcName);
        w.I32(m.Line);
        w.EndLength(len);
    }

    public static void ReturnStatus(TdsWriter w, int value) { w.U8(0x79); w.I32(value); }

    public static void ReturnValue(TdsWriter w, ushort ordinal, string name, SqlType type, object? value)
    {
        var t = TdsTypes.Fit(type, [value]);
        w.U8(0xAC);
        w.U16(ordinal);
        w.BVarChar(name.StartsWith('@') ? name : "@" + name);
        w.U8(0x01);            // output parameter
        w.U32(0); w.U16(0);    // user type, flags
        TdsTypes.WriteTypeInfo(w, t);
        TdsTypes.WriteValue(w, t, value);
    }

    /// <summary>COLMETADATA followed by one ROW per row.</summary>
    public static void ResultSet(TdsWriter w, ResultSet rs)
    {
        var types = new SqlType[rs.Columns.Count];
        for (int c = 0; c < types.Length; c++)
        {
            int col = c;
            types[c] = TdsTypes.Fit(rs.Columns[c].Type, rs.Rows.Select(r => r[col]));
        }
        w.U8(0x81);
        w.U16((ushort)types.Length);
        for (int c = 0; c < types.Length; c++)
        {
            w.U32(0);
            // every type goes out in its nullable form (INTN, BITN, ...) with a length before each value,
            // so every column is flagged nullable: SqlClient reads a column flagged NOT NULL in the
            // fixed form of its type, without that length
            w.U16(0x01 | 0x08); // nullable, updateable unknown
            TdsTypes.WriteTypeInfo(w, types[c]);
            w.BVarChar(rs.Columns[c].Name);
        }
        foreach (var row in rs.Rows)
        {
            w.U8(0xD1);
            for (int c = 0; c < types.Length; c++) TdsTypes.WriteValue(w, types[c], row[c]);
        }
    }
}
