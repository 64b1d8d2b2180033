// Stand-in for Microsoft SQL Server (development and tests only): the contract between the TDS
// front end (Tds/) and the T-SQL engine on SQLite (Engine/).
namespace SqlServerStandIn;

/// <summary>SQL Server data types as they go over the wire in COLMETADATA and RPC parameters.</summary>
public enum SqlTypeKind
{
    Bit, TinyInt, SmallInt, Int, BigInt, Decimal, Money, SmallMoney, Float, Real,
    Date, Time, DateTime, DateTime2, SmallDateTime, DateTimeOffset,
    Char, VarChar, NChar, NVarChar, Text, NText, Binary, VarBinary, Image, UniqueIdentifier, Xml,
    /// <summary>sql_variant-free marker for a table-valued parameter.</summary>
    Table
}

/// <summary>A SQL Server type. Length is in characters (n types) or bytes; -1 means MAX.</summary>
public readonly record struct SqlType(SqlTypeKind Kind, int Length = 0, byte Precision = 0, byte Scale = 0);

/// <summary>
/// Values cross the contract as CLR objects: bool, byte, short, int, long, decimal, double, float,
/// DateTime, TimeSpan, DateTimeOffset, string, byte[], Guid; null stands for SQL NULL.
/// </summary>
public sealed record ColumnInfo(string Name, SqlType Type, bool Nullable = true);

/// <summary>One row set of a table-valued parameter.</summary>
public sealed record TableValue(string TypeName, IReadOnlyList<ColumnInfo> Columns, IReadOnlyList<object?[]> Rows);

/// <summary>An RPC parameter. Name may be empty (positional). Value is a TableValue for Table.</summary>
public sealed record RpcParameter(string Name, SqlType Type, object? Value, bool IsOutput, bool IsDefault = false);

/// <summary>What one request produces, in order.</summary>
public abstract record ResultItem;
/// <summary>A row set: COLMETADATA then ROW tokens.</summary>
public sealed record ResultSet(IReadOnlyList<ColumnInfo> Columns, IReadOnlyList<object?[]> Rows) : ResultItem;
/// <summary>End of one statement: DONE/DONEINPROC; RowCount null when no count is reported (SET NOCOUNT ON or no rows affected concept).</summary>
public sealed record StatementDone(long? RowCount) : ResultItem;
/// <summary>RETURNSTATUS of a procedure call.</summary>
public sealed record ReturnStatus(int Value) : ResultItem;
/// <summary>RETURNVALUE for an OUTPUT parameter of an RPC call.</summary>
public sealed record OutputValue(string Name, SqlType Type, object? Value) : ResultItem;
/// <summary>An ERROR token (Class >= 11) or INFO token (Class &lt;= 10, e.g. PRINT).</summary>
public sealed record Message(int Number, byte State, byte Class, string Text, string ProcName = "", int Line = 1) : ResultItem;

public interface IEngine
{
    /// <summary>A session per client connection: SET options, #temp tables and the transaction live here.</summary>
    IEngineSession OpenSession(string? database);
}

public interface IEngineSession : IDisposable
{
    /// <summary>Current database name (ENVCHANGE after LOGIN7 and USE).</summary>
    string Database { get; }
    /// <summary>Depth of the open transaction (0 = none); the front end reports changes as ENVCHANGE.</summary>
    int TransactionCount { get; }
    /// <summary>A SQL batch (SQLBatch packet).</summary>
    IReadOnlyList<ResultItem> ExecuteBatch(string sql);
    /// <summary>An RPC request: a procedure by name (sp_executesql included) with its parameters.</summary>
    IReadOnlyList<ResultItem> ExecuteRpc(string procedureName, IReadOnlyList<RpcParameter> parameters);
    /// <summary>Transaction manager requests.</summary>
    void BeginTransaction();
    void CommitTransaction();
    void RollbackTransaction();
    /// <summary>The reset-connection flag of a pooled connection: drop #temp tables, roll back, reset SET options.</summary>
    void Reset();
}
