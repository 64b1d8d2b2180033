// Stand-in for Microsoft SQL Server (development and tests only): the part of batch compilation
// that SQL Server does before running anything: column names of tables that already exist.
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

public sealed partial class EngineSession
{
    /// <summary>
    /// SQL Server compiles a whole batch first; deferred name resolution excuses missing tables, but
    /// an unknown column of an existing table in INSERT/UPDATE fails the batch with 207 before any statement runs.
    /// </summary>
    void CompileCheck(TSqlFragment batch)
    {
        var v = new ColumnCheck(this);
        batch.Accept(v);
        if (v.Error is not null) throw v.Error;
    }

    sealed class ColumnCheck : TSqlFragmentVisitor
    {
        readonly EngineSession _s;
        public TsqlError? Error;
        public ColumnCheck(EngineSession s) { _s = s; }

        TableDef? Existing(TableReference tr) => tr is NamedTableReference nt && !nt.SchemaObject.BaseIdentifier.Value.StartsWith('#') && nt.SchemaObject.DatabaseIdentifier is null
            ? _s.Catalog.Find(nt.SchemaObject.BaseIdentifier.Value, "U")?.Table : null;

        void Need(TableDef t, ColumnReferenceExpression c)
        {
            var name = c.MultiPartIdentifier?.Identifiers[^1].Value;
            if (Error is null && name is not null && t.Column(name) is null)
                Error = new TsqlError(207, $"Invalid column name '{name}'.", 16, 1, true) { Line = c.StartLine };
        }

        public override void ExplicitVisit(InsertSpecification node)
        {
            if (Existing(node.Target) is { } t) foreach (var c in node.Columns) Need(t, c);
            base.ExplicitVisit(node);
        }

        public override void ExplicitVisit(UpdateSpecification node)
        {
            // only a plain UPDATE of a table by its own name: with FROM the target may be an alias
            if (node.FromClause is null && Existing(node.Target) is { } t)
                foreach (var sc in node.SetClauses.OfType<AssignmentSetClause>())
                    if (sc.Column is not null) Need(t, sc.Column);
            base.ExplicitVisit(node);
        }
    }
}
