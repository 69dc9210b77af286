// Stand-in for the EntityFramework6.Npgsql package: provider services, provider manifest and the EXEC interceptor.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.Interception;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace Npgsql
{
    public class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();
        static readonly NpgsqlProviderManifest Manifest = new NpgsqlProviderManifest();

        /// <summary>
        /// This stub returns a fixed token without opening the connection, whereas the package
        /// reports the version of the connected server.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection) { return "15"; }

        /// <summary>
        /// This stub ignores the token and returns one shared manifest, whereas the package builds
        /// a manifest for the given token.
        /// </summary>
        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) { return Manifest; }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new NpgsqlCommand();
            command.CommandText = new NpgsqlSqlGenerator(command).Generate(commandTree);
            foreach (var p in commandTree.Parameters)
                command.Parameters.Add(new NpgsqlParameter { ParameterName = p.Key, DbType = TipoDb(p.Value) });
            return CreateCommandDefinition(command);
        }

        internal static DbType TipoDb(TypeUsage tipo)
        {
            switch (((PrimitiveType)tipo.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return DbType.Boolean;
                case PrimitiveTypeKind.Byte: return DbType.Byte;
                case PrimitiveTypeKind.Int16: return DbType.Int16;
                case PrimitiveTypeKind.Int32: return DbType.Int32;
                case PrimitiveTypeKind.Int64: return DbType.Int64;
                case PrimitiveTypeKind.Single: return DbType.Single;
                case PrimitiveTypeKind.Double: return DbType.Double;
                case PrimitiveTypeKind.Decimal: return DbType.Decimal;
                case PrimitiveTypeKind.DateTime: return DbType.DateTime;
                case PrimitiveTypeKind.Guid: return DbType.Guid;
                case PrimitiveTypeKind.Binary: return DbType.Binary;
                default: return DbType.String;
            }
        }
    }

    class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        const string Xml = @"<ProviderManifest Namespace='Npgsql' xmlns='http://schemas.microsoft.com/ado/2006/04/edm/providermanifest'><Types>
<Type Name='bool' PrimitiveTypeKind='Boolean'/><Type Name='int2' PrimitiveTypeKind='Int16'/><Type Name='int4' PrimitiveTypeKind='Int32'/>
<Type Name='int8' PrimitiveTypeKind='Int64'/><Type Name='float4' PrimitiveTypeKind='Single'/><Type Name='float8' PrimitiveTypeKind='Double'/>
<Type Name='numeric' PrimitiveTypeKind='Decimal'><FacetDescriptions><Precision Minimum='1' Maximum='1000' DefaultValue='18' Constant='false'/>
<Scale Minimum='0' Maximum='1000' DefaultValue='2' Constant='false'/></FacetDescriptions></Type>
<Type Name='text' PrimitiveTypeKind='String'><FacetDescriptions><MaxLength DefaultValue='1073741823' Constant='true'/><Unicode DefaultValue='true' Constant='true'/><FixedLength DefaultValue='false' Constant='true'/></FacetDescriptions></Type>
<Type Name='varchar' PrimitiveTypeKind='String'><FacetDescriptions><MaxLength Minimum='1' Maximum='10485760' DefaultValue='10485760' Constant='false'/>
<Unicode DefaultValue='true' Constant='true'/><FixedLength DefaultValue='false' Constant='true'/></FacetDescriptions></Type>
<Type Name='timestamp' PrimitiveTypeKind='DateTime'><FacetDescriptions><Precision Minimum='0' Maximum='6' DefaultValue='6' Constant='false'/></FacetDescriptions></Type><Type Name='uuid' PrimitiveTypeKind='Guid'/>
<Type Name='bytea' PrimitiveTypeKind='Binary'><FacetDescriptions><MaxLength DefaultValue='1073741823' Constant='true'/><FixedLength DefaultValue='false' Constant='true'/></FacetDescriptions></Type>
</Types><Functions/></ProviderManifest>";

        public NpgsqlProviderManifest() : base(XmlReader.Create(new StringReader(Xml))) { }

        public override bool SupportsInExpression() { return true; }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // Every request throws here, whereas the package supplies the store schema definition
            // and mapping XML, so any EF operation that asks for that XML fails with this stub.
            throw new ProviderIncompatibleException("Npgsql: " + informationType);
        }

        PrimitiveType Store(string nombre) { return StoreTypeNameToStorePrimitiveType[nombre]; }

        static object Faceta(TypeUsage t, string nombre)
        {
            Facet f;
            return t.Facets.TryGetValue(nombre, false, out f) && f.Value != null && !f.IsUnbounded ? f.Value : null;
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            switch (((PrimitiveType)edmType.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return TypeUsage.CreateDefaultTypeUsage(Store("bool"));
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.Int16: return TypeUsage.CreateDefaultTypeUsage(Store("int2"));
                case PrimitiveTypeKind.Int32: return TypeUsage.CreateDefaultTypeUsage(Store("int4"));
                case PrimitiveTypeKind.Int64: return TypeUsage.CreateDefaultTypeUsage(Store("int8"));
                case PrimitiveTypeKind.Single: return TypeUsage.CreateDefaultTypeUsage(Store("float4"));
                case PrimitiveTypeKind.Double: return TypeUsage.CreateDefaultTypeUsage(Store("float8"));
                case PrimitiveTypeKind.DateTime: return TypeUsage.CreateDefaultTypeUsage(Store("timestamp"));
                case PrimitiveTypeKind.Guid: return TypeUsage.CreateDefaultTypeUsage(Store("uuid"));
                case PrimitiveTypeKind.Binary: return TypeUsage.CreateBinaryTypeUsage(Store("bytea"), false);
                case PrimitiveTypeKind.Decimal:
                    var p = Faceta(edmType, "Precision"); var s = Faceta(edmType, "Scale");
                    return p != null && s != null ? TypeUsage.CreateDecimalTypeUsage(Store("numeric"), (byte)p, (byte)s)
                        : TypeUsage.CreateDecimalTypeUsage(Store("numeric"), 18, 2);
                case PrimitiveTypeKind.String:
                    var max = Faceta(edmType, "MaxLength");
                    return max != null ? TypeUsage.CreateStringTypeUsage(Store("varchar"), true, false, (int)max)
                        : TypeUsage.CreateStringTypeUsage(Store("text"), true, false);
            }
            throw new NotSupportedException("Npgsql: tipo " + edmType.EdmType.Name);
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var nombre = storeType.EdmType.Name;
            var edm = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            var max = Faceta(storeType, "MaxLength");
            if (nombre == "varchar" && max != null) return TypeUsage.CreateStringTypeUsage(edm, true, false, (int)max);
            if (nombre == "varchar" || nombre == "text") return TypeUsage.CreateStringTypeUsage(edm, true, false);
            if (nombre == "bytea") return TypeUsage.CreateBinaryTypeUsage(edm, false);
            if (nombre == "numeric")
            {
                var p = Faceta(storeType, "Precision"); var s = Faceta(storeType, "Scale");
                return TypeUsage.CreateDecimalTypeUsage(edm, (byte)(p ?? (byte)18), (byte)(s ?? (byte)2));
            }
            return TypeUsage.CreateDefaultTypeUsage(edm);
        }
    }

    public class NpgsqlExecInterceptor : IDbCommandInterceptor
    {
        static readonly Regex Exec = new Regex(@"^\s*EXEC(?:UTE)?\s+([\w.""]+)\s*(.*?)[\s;]*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        static void Reescribir(DbCommand command)
        {
            var m = Exec.Match(command.CommandText ?? "");
            if (m.Success) command.CommandText = "SELECT * FROM " + m.Groups[1].Value + "(" + m.Groups[2].Value + ")";
        }

        public void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext) { Reescribir(command); }
        public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext) { Reescribir(command); }
        public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) { Reescribir(command); }
        public void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext) { }
        public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext) { }
        public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) { }
    }
}
