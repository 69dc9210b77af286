// Stand-in for the EntityFramework6.Npgsql package: PostgreSQL text from EF command trees (constants sent as parameters).
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using System.Text;

namespace Npgsql
{
    // Forma: un valor escalar (Sql) o un registro de campos con nombre.
    class Forma
    {
        public string Sql;
        public List<KeyValuePair<string, Forma>> Campos;
        public Forma(string sql) { Sql = sql; }
        public Forma(List<KeyValuePair<string, Forma>> campos) { Campos = campos; }

        public Forma Campo(string nombre)
        {
            foreach (var c in Campos ?? throw new NotSupportedException("Npgsql: campo " + nombre)) if (c.Key == nombre) return c.Value;
            throw new NotSupportedException("Npgsql: campo " + nombre);
        }

        public IEnumerable<string> Hojas() { return Campos == null ? new[] { Sql } : Campos.SelectMany(c => c.Value.Hojas()); }

        public Forma Mapear(Func<string, string> f)
        {
            return Campos == null ? new Forma(f(Sql)) : new Forma(Campos.Select(c => new KeyValuePair<string, Forma>(c.Key, c.Value.Mapear(f))).ToList());
        }
    }

    // Sel: un SELECT en construcción; las operaciones se agregan mientras la semántica lo permita.
    class Sel
    {
        public string From, Where, Limit;
        public Forma Fila, Salida;
        public List<string> GroupBy, OrderBy;
        public bool Distinct, WithTies, EsJoin;
        public Forma Actual => Salida ?? Fila;
        public bool Simple => From != null && Salida == null && Where == null && GroupBy == null && OrderBy == null && Limit == null && !Distinct;
    }

    class NpgsqlSqlGenerator
    {
        readonly NpgsqlCommand command;
        readonly HashSet<string> alias = new HashSet<string>();
        readonly List<KeyValuePair<string, Forma>> vars = new List<KeyValuePair<string, Forma>>();
        int constantes;

        public NpgsqlSqlGenerator(NpgsqlCommand command) { this.command = command; }

        public string Generate(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree q:
                    Render(Rel(q.Query, "Query"), out var sql);
                    return sql;
                case DbInsertCommandTree i:
                    {
                        var tabla = Destino(i.Target);
                        var sets = i.SetClauses.Cast<DbSetClause>().ToList();
                        return "INSERT INTO " + tabla + (sets.Count == 0 ? " DEFAULT VALUES" :
                            " (" + string.Join(", ", sets.Select(s => Scalar(s.Property))) + ") VALUES (" + string.Join(", ", sets.Select(s => Scalar(s.Value))) + ")")
                            + Returning(i.Returning);
                    }
                case DbUpdateCommandTree u:
                    {
                        var tabla = Destino(u.Target);
                        var sets = u.SetClauses.Cast<DbSetClause>().Select(s => Scalar(s.Property) + " = " + Scalar(s.Value)).ToList();
                        if (sets.Count == 0)
                        {
                            var et = ((DbScanExpression)u.Target.Expression).Target.ElementType;
                            var col = Q((Props(et).FirstOrDefault(p => !et.KeyMembers.Contains(p)) ?? Props(et)[0]).Name);
                            sets.Add(col + " = " + col);
                        }
                        return "UPDATE " + tabla + " SET " + string.Join(", ", sets) + " WHERE " + Scalar(u.Predicate) + Returning(u.Returning);
                    }
                case DbDeleteCommandTree d:
                    return "DELETE FROM " + Destino(d.Target) + " WHERE " + Scalar(d.Predicate);
            }
            throw new NotSupportedException("Npgsql: " + tree.GetType().Name);
        }

        string Destino(DbExpressionBinding target)
        {
            var set = ((DbScanExpression)target.Expression).Target;
            vars.Add(new KeyValuePair<string, Forma>(target.VariableName, Fila(set.ElementType, Q)));
            return Tabla(set);
        }

        string Returning(DbExpression r) { return r == null ? "" : " RETURNING " + string.Join(", ", ToShape(r).Hojas()); }

        static string Q(string nombre) { return "\"" + nombre.Replace("\"", "\"\"") + "\""; }

        static string Tabla(EntitySetBase set)
        {
            var es = (EntitySet)set;
            return (string.IsNullOrEmpty(es.Schema) ? "" : Q(es.Schema) + ".") + Q(es.Table ?? es.Name);
        }

        static Forma Fila(EntityTypeBase tipo, Func<string, string> columna)
        {
            return new Forma(Props(tipo).Select(p => new KeyValuePair<string, Forma>(p.Name, new Forma(columna(p.Name)))).ToList());
        }

        static List<EdmProperty> Props(EdmType tipo) { return ((StructuralType)tipo).Members.OfType<EdmProperty>().ToList(); }

        string Alias(string hint)
        {
            hint = string.IsNullOrEmpty(hint) ? "t" : hint;
            var a = hint;
            for (var i = 1; !alias.Add(a); i++) a = hint + "_" + i;
            return a;
        }

        T Con<T>(Func<T> fn, params KeyValuePair<string, Forma>[] ligaduras)
        {
            vars.AddRange(ligaduras);
            var r = fn();
            vars.RemoveRange(vars.Count - ligaduras.Length, ligaduras.Length);
            return r;
        }

        static KeyValuePair<string, Forma> Par(string nombre, Forma f) { return new KeyValuePair<string, Forma>(nombre, f); }

        // ---------- relaciones ----------

        Sel Entrada(DbExpression e, string variable, Func<Sel, bool> envolver)
        {
            var s = Rel(e, variable);
            return envolver(s) ? Envolver(s, variable) : s;
        }

        Sel Envolver(Sel s, string hint)
        {
            var cols = Render(s, out var sql);
            var a = Alias(hint);
            return new Sel { From = "(" + sql + ") AS " + Q(a), Fila = cols.Mapear(c => Q(a) + "." + Q(c)) };
        }

        KeyValuePair<string, Forma> Item(DbExpressionBinding b, out string texto)
        {
            var s = Rel(b.Expression, b.VariableName);
            if (!s.Simple) s = Envolver(s, b.VariableName);
            texto = s.EsJoin ? "(" + s.From + ")" : s.From;
            return Par(b.VariableName, s.Fila);
        }

        Forma Render(Sel s, out string sql)
        {
            var lista = new List<string>();
            var usados = new HashSet<string>();
            var cols = Columnas(s.Actual, "C1", lista, usados);
            if (lista.Count == 0) lista.Add("1 AS \"C1\"");
            var sb = new StringBuilder("SELECT ");
            if (s.Distinct) sb.Append("DISTINCT ");
            sb.Append(string.Join(", ", lista));
            if (s.From != null) sb.Append(" FROM ").Append(s.From);
            if (s.Where != null) sb.Append(" WHERE ").Append(s.Where);
            if (s.GroupBy?.Count > 0) sb.Append(" GROUP BY ").Append(string.Join(", ", s.GroupBy));
            if (s.OrderBy?.Count > 0) sb.Append(" ORDER BY ").Append(string.Join(", ", s.OrderBy));
            if (s.Limit != null) sb.Append(s.WithTies && s.OrderBy?.Count > 0 ? " FETCH FIRST (" + s.Limit + ") ROWS WITH TIES" : " LIMIT " + s.Limit);
            sql = sb.ToString();
            return cols;
        }

        static Forma Columnas(Forma f, string nombre, List<string> lista, HashSet<string> usados)
        {
            if (f.Campos != null)
                return new Forma(f.Campos.Select(c => Par(c.Key, Columnas(c.Value, c.Key, lista, usados))).ToList());
            var col = nombre;
            for (var i = 1; !usados.Add(col); i++) col = nombre + "_" + i;
            lista.Add(f.Sql + " AS " + Q(col));
            return new Forma(col);
        }

        Sel Rel(DbExpression e, string hint)
        {
            switch (e)
            {
                case DbScanExpression scan:
                    {
                        var a = Alias(hint);
                        return new Sel { From = Tabla(scan.Target) + " AS " + Q(a), Fila = Fila(scan.Target.ElementType, c => Q(a) + "." + Q(c)) };
                    }
                case DbFilterExpression f:
                    {
                        var s = Entrada(f.Input.Expression, f.Input.VariableName, x => x.GroupBy != null || x.Distinct || x.Limit != null);
                        var w = Con(() => Scalar(f.Predicate), Par(f.Input.VariableName, s.Actual));
                        s.Where = s.Where == null ? w : "(" + s.Where + " AND " + w + ")";
                        return s;
                    }
                case DbProjectExpression p:
                    {
                        var s = Entrada(p.Input.Expression, p.Input.VariableName, x => x.Distinct);
                        s.Salida = Con(() => ToShape(p.Projection), Par(p.Input.VariableName, s.Actual));
                        return s;
                    }
                case DbSortExpression o:
                    {
                        var s = Entrada(o.Input.Expression, o.Input.VariableName, x => x.Distinct || x.Limit != null);
                        s.OrderBy = Con(() => Orden(o.SortOrder), Par(o.Input.VariableName, s.Actual));
                        return s;
                    }
                case DbLimitExpression l:
                    {
                        var s = Rel(l.Argument, hint);
                        if (s.Limit != null) s = Envolver(s, hint);
                        s.Limit = Scalar(l.Limit);
                        s.WithTies = l.WithTies;
                        return s;
                    }
                case DbDistinctExpression d:
                    {
                        var s = Rel(d.Argument, hint);
                        if (s.Limit != null) s = Envolver(s, hint);
                        s.Salida = s.Actual;
                        s.Distinct = true;
                        s.OrderBy = null;
                        return s;
                    }
                case DbGroupByExpression g:
                    {
                        var s = Entrada(g.Input.Expression, g.Input.VariableName, x => x.GroupBy != null || x.Distinct || x.Limit != null);
                        s.OrderBy = null;
                        var props = Props(((CollectionType)g.ResultType.EdmType).TypeUsage.EdmType);
                        var campos = new List<KeyValuePair<string, Forma>>();
                        var grupo = new List<string>();
                        Con(() =>
                        {
                            for (var i = 0; i < g.Keys.Count; i++)
                            {
                                var f = ToShape(g.Keys[i]);
                                campos.Add(Par(props[i].Name, f));
                                grupo.AddRange(f.Hojas());
                            }
                            for (var j = 0; j < g.Aggregates.Count; j++)
                                campos.Add(Par(props[g.Keys.Count + j].Name, new Forma(Agregado(g.Aggregates[j]))));
                            return 0;
                        }, Par(g.Input.VariableName, s.Actual), Par(g.Input.GroupVariableName, s.Actual));
                        s.GroupBy = grupo;
                        s.Salida = new Forma(campos);
                        return s;
                    }
                case DbJoinExpression j:
                    {
                        var l = Item(j.Left, out var lt);
                        var r = Item(j.Right, out var rt);
                        var tipo = j.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN " : " LEFT OUTER JOIN ";
                        var on = Con(() => Scalar(j.JoinCondition), l, r);
                        return new Sel { From = lt + tipo + rt + " ON " + on, Fila = new Forma(new List<KeyValuePair<string, Forma>> { l, r }), EsJoin = true };
                    }
                case DbApplyExpression a:
                    {
                        var l = Item(a.Input, out var lt);
                        var r = Con(() => Envolver(Rel(a.Apply.Expression, a.Apply.VariableName), a.Apply.VariableName), l);
                        var from = lt + (a.ExpressionKind == DbExpressionKind.CrossApply ? " CROSS JOIN LATERAL " + r.From : " LEFT JOIN LATERAL " + r.From + " ON TRUE");
                        return new Sel { From = from, Fila = new Forma(new List<KeyValuePair<string, Forma>> { l, Par(a.Apply.VariableName, r.Fila) }), EsJoin = true };
                    }
                case DbNewInstanceExpression n when n.ResultType.EdmType is CollectionType && n.Arguments.Count > 0:
                    {
                        var partes = new List<string>();
                        Forma cols = null;
                        foreach (var arg in n.Arguments)
                        {
                            var c = Render(new Sel { Salida = ToShape(arg) }, out var sql);
                            cols = cols ?? c;
                            partes.Add("(" + sql + ")");
                        }
                        var a = Alias(hint);
                        return new Sel { From = "(" + string.Join(" UNION ALL ", partes) + ") AS " + Q(a), Fila = cols.Mapear(c => Q(a) + "." + Q(c)) };
                    }
            }
            // Relational nodes not handled above end here with NotSupportedException. These
            // include the skip, union-all, intersect, except and cross-join trees, which the
            // package translates.
            throw new NotSupportedException("Npgsql: expresión " + e.ExpressionKind);
        }

        List<string> Orden(IList<DbSortClause> claves)
        {
            return claves.Where(c => !(c.Expression is DbConstantExpression))
                .Select(c => Scalar(c.Expression) + (c.Ascending ? " ASC NULLS FIRST" : " DESC NULLS LAST")).ToList();
        }

        string Agregado(DbAggregate ag)
        {
            var fa = (DbFunctionAggregate)ag;
            var nombre = fa.Function.Name;
            var fn = nombre == "Count" || nombre == "BigCount" ? "COUNT" : nombre == "Sum" || nombre == "Avg" || nombre == "Min" || nombre == "Max" ? nombre.ToUpperInvariant() : null;
            if (fn == null) throw new NotSupportedException("Npgsql: agregado " + nombre);
            return "CAST(" + fn + "(" + (fa.Distinct ? "DISTINCT " : "") + Scalar(fa.Arguments[0]) + ") AS " + TipoSql(fa.ResultType) + ")";
        }

        // ---------- escalares ----------

        Forma ToShape(DbExpression e)
        {
            switch (e)
            {
                case DbVariableReferenceExpression v:
                    for (var i = vars.Count - 1; i >= 0; i--) if (vars[i].Key == v.VariableName) return vars[i].Value;
                    throw new NotSupportedException("Npgsql: variable " + v.VariableName);
                case DbPropertyExpression p:
                    return ToShape(p.Instance).Campo(p.Property.Name);
                case DbNewInstanceExpression n when !(n.ResultType.EdmType is CollectionType):
                    return new Forma(Props(n.ResultType.EdmType).Select((p, i) => Par(p.Name, ToShape(n.Arguments[i]))).ToList());
            }
            return new Forma(Scalar(e));
        }

        static string TipoSql(TypeUsage t)
        {
            switch (((PrimitiveType)t.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return "bool";
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.Int16: return "int2";
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Int64: return "int8";
                case PrimitiveTypeKind.Single: return "float4";
                case PrimitiveTypeKind.Double: return "float8";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.Guid: return "uuid";
                case PrimitiveTypeKind.Binary: return "bytea";
                default: return "text";
            }
        }

        static string Op(DbExpressionKind k)
        {
            switch (k)
            {
                case DbExpressionKind.Equals: return " = ";
                case DbExpressionKind.NotEquals: return " <> ";
                case DbExpressionKind.LessThan: return " < ";
                case DbExpressionKind.LessThanOrEquals: return " <= ";
                case DbExpressionKind.GreaterThan: return " > ";
                case DbExpressionKind.GreaterThanOrEquals: return " >= ";
                case DbExpressionKind.Plus: return " + ";
                case DbExpressionKind.Minus: return " - ";
                case DbExpressionKind.Multiply: return " * ";
                case DbExpressionKind.Divide: return " / ";
                case DbExpressionKind.Modulo: return " % ";
            }
            throw new NotSupportedException("Npgsql: operador " + k);
        }

        string Scalar(DbExpression e)
        {
            switch (e)
            {
                case DbVariableReferenceExpression _:
                case DbPropertyExpression _:
                    return ToShape(e).Sql ?? throw new NotSupportedException("Npgsql: registro usado como valor");
                case DbConstantExpression c:
                    var nombre = "c" + constantes++;
                    command.Parameters.Add(new NpgsqlParameter { ParameterName = nombre, DbType = NpgsqlServices.TipoDb(c.ResultType), Value = c.Value });
                    return "@" + nombre;
                case DbNullExpression _:
                    return "CAST(NULL AS " + TipoSql(e.ResultType) + ")";
                case DbParameterReferenceExpression p:
                    return "@" + p.ParameterName;
                case DbComparisonExpression c:
                    return "(" + Scalar(c.Left) + Op(c.ExpressionKind) + Scalar(c.Right) + ")";
                case DbArithmeticExpression a:
                    return a.ExpressionKind == DbExpressionKind.UnaryMinus ? "(-" + Scalar(a.Arguments[0]) + ")"
                        : "(" + Scalar(a.Arguments[0]) + Op(a.ExpressionKind) + Scalar(a.Arguments[1]) + ")";
                case DbAndExpression a:
                    return "(" + Scalar(a.Left) + " AND " + Scalar(a.Right) + ")";
                case DbOrExpression o:
                    return "(" + Scalar(o.Left) + " OR " + Scalar(o.Right) + ")";
                case DbNotExpression n:
                    return "(NOT " + Scalar(n.Argument) + ")";
                case DbIsNullExpression n:
                    return "(" + Scalar(n.Argument) + " IS NULL)";
                case DbInExpression i:
                    return i.List.Count == 0 ? "FALSE" : "(" + Scalar(i.Item) + " IN (" + string.Join(", ", i.List.Select(Scalar)) + "))";
                case DbCaseExpression c:
                    {
                        var sb = new StringBuilder("CASE");
                        for (var k = 0; k < c.When.Count; k++) sb.Append(" WHEN ").Append(Scalar(c.When[k])).Append(" THEN ").Append(Scalar(c.Then[k]));
                        return sb.Append(" ELSE ").Append(Scalar(c.Else)).Append(" END").ToString();
                    }
                case DbCastExpression c:
                    return "CAST(" + Scalar(c.Argument) + " AS " + TipoSql(c.ResultType) + ")";
                case DbFunctionExpression f:
                    return Funcion(f);
                case DbElementExpression el:
                    Render(Rel(el.Argument, "Element"), out var sql);
                    return "(" + sql + ")";
                case DbIsEmptyExpression ie:
                    Render(Rel(ie.Argument, "Exists"), out var sub);
                    return "(NOT EXISTS (" + sub + "))";
            }
            // Scalar kinds not handled above, such as LIKE, throw here, whereas the package
            // translates LIKE.
            throw new NotSupportedException("Npgsql: expresión " + e.ExpressionKind);
        }

        // Only what the queries in src produce: ToUpper() and string.Contains, which EF sends as IndexOf(...) > 0.
        string Funcion(DbFunctionExpression f)
        {
            var a = f.Arguments.Select(Scalar).ToList();
            if (f.Function.NamespaceName == "Edm")
                switch (f.Function.Name)
                {
                    case "ToUpper": return "upper(" + a[0] + ")";
                    case "IndexOf": return "strpos(lower(" + a[1] + "), lower(" + a[0] + "))";
                }
            // Any other function, canonical or store, throws here, whereas the package translates
            // many more, such as Length, Trim and Substring.
            throw new NotSupportedException("Npgsql: función " + f.Function.FullName);
        }
    }
}
