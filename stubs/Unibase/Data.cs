// Stand-in for the Unibase platform's data layer (Unibase.Data.*, Unibase.Platform.Data, .Objects,
// .Managers): the platform and its database are not to be had here. One in-memory store shared by every
// manager does the real work: tables by name, rows as case-insensitive column -> value, filters,
// inserts and updates, and nested transactions whose rollback restores the store.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;

namespace Unibase.Data.Enums
{
    public enum SortOrder { Ascending, Asc = Ascending }
}

namespace Unibase.Data.Sorting
{
    public class Sort
    {
        public Sort(string column, Unibase.Data.Enums.SortOrder order) { Column = column; Order = order; }
        public string Column { get; }
        public Unibase.Data.Enums.SortOrder Order { get; }
    }

    public class SortList : List<Sort> { }
}

namespace Unibase.Data.SqlClient
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AuditAttribute : Attribute
    {
        public AuditAttribute(bool enabled) { Enabled = enabled; }
        public bool Enabled { get; }
    }
}

namespace Unibase.Helpers.CultureHelper
{
    // The module names this namespace in a using and calls nothing of it.
    public static class CultureHelper { }
}

namespace Unibase.Platform.Data.Upgrade
{
    // The module names this namespace in a using and calls nothing of it.
    public static class Upgrade { }
}

namespace Unibase.Data.Expressions
{
    public abstract class Exp
    {
        public static Exp Eq(string column, object value) => new EqExp(column, value);
        public static Exp operator !(Exp exp) => new NotExp(exp);
        public static Exp operator &(Exp left, Exp right)
            => left is null ? right : right is null ? left : new AndExp(left, right);

        public abstract bool Matches(IDictionary<string, object> row);

        private sealed class EqExp : Exp
        {
            private readonly string column; private readonly object value;
            public EqExp(string column, object value) { this.column = column; this.value = value; }
            public override bool Matches(IDictionary<string, object> row)
                => row.TryGetValue(column, out object found) && SameValue(found, value);
        }

        private sealed class NotExp : Exp
        {
            private readonly Exp inner;
            public NotExp(Exp inner) { this.inner = inner; }
            public override bool Matches(IDictionary<string, object> row) => !inner.Matches(row);
        }

        private sealed class AndExp : Exp
        {
            private readonly Exp left, right;
            public AndExp(Exp left, Exp right) { this.left = left; this.right = right; }
            public override bool Matches(IDictionary<string, object> row) => left.Matches(row) && right.Matches(row);
        }

        internal static bool SameValue(object a, object b)
        {
            if (a is null || b is null) return a is null && b is null;
            if (IsNumber(a) && IsNumber(b)) return Convert.ToDecimal(a) == Convert.ToDecimal(b);
            return a.Equals(b);
        }

        private static bool IsNumber(object o)
            => o is int || o is long || o is short || o is byte || o is double || o is float || o is decimal;
    }
}

namespace Unibase.Data.Sql
{
    public class Select
    {
        public Select(string tableName) { TableName = tableName; }
        public string TableName { get; }
    }

    public class Update
    {
        public Update(string tableName) { TableName = tableName; }
        public string TableName { get; }
        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal Exp Condition { get; private set; }
        public Update Value(string column, object value) { Values[column] = value; return this; }
        public Update Where(Exp condition) { Condition = condition; return this; }
    }
}

namespace Unibase.Data.Custom
{
    public abstract class BaseInfo
    {
        public virtual Select GetQuery() => null;
    }
}

namespace Unibase.Platform.Objects
{
    public interface IEntity<TKey>
    {
        TKey __Id { get; set; }
        string __PkColumn { get; }
        string __TableName { get; }
    }
}

namespace Unibase.Platform.Data
{
    public interface IInfo { }

    public abstract class NBaseInfo
    {
        public virtual string __TableName => null;
        public DateTime? CreatedDate { get; set; }
        public virtual Select GetQuery() => null;
    }

    public abstract class BaseEntity
    {
        public bool __IsNewEntity { get; set; }
        public int statusid { get; set; }
    }

    public class BaseRequest { }

    public class EntityOptions
    {
        public bool IsIdentity { get; set; }
        public bool IsNewEntity { get; set; }
        public string PkColumn { get; set; }
        public string TableName { get; set; }
    }

    public class UserIdentity
    {
        public long TenantId { get; set; }
        public long UserId { get; set; }
        public string Name { get; set; }
    }

    public class Transaction
    {
        internal Dictionary<string, List<Dictionary<string, object>>> Snapshot { get; set; }
    }

    public sealed class TransactionScope : IDisposable
    {
        private readonly ActionRequest owner;
        internal TransactionScope(ActionRequest owner, bool startedLocal) { this.owner = owner; StartedLocal = startedLocal; }
        public bool StartedLocal { get; }
        public void Dispose() { if (StartedLocal) owner.Transaction = null; }
    }

    public class SelectRequest
    {
        private Exp filter;
        public SelectRequest() { }
        public SelectRequest(Transaction transaction) { Transaction = transaction; }
        public Transaction Transaction { get; set; }
        public UserIdentity Identity { get; set; }
        public void Filter(Exp exp) { filter = exp; }
        public Exp Filter() => filter;
    }

    public class ActionRequest
    {
        public Transaction Transaction { get; set; }
        public UserIdentity Identity { get; set; }

        public TransactionScope BeginTransaction()
        {
            if (Transaction != null) return new TransactionScope(this, false);
            Transaction = new Transaction { Snapshot = DataStore.Snapshot() };
            return new TransactionScope(this, true);
        }

        public void CommitTransaction() { Transaction = null; }

        public void RollbackTransaction() { if (Transaction != null) DataStore.Restore(Transaction.Snapshot); }
    }

    public enum ResponseStatus { Success, Failure }

    public class SelectResponse<T>
    {
        public T Result { get; set; }
    }

    public class ActionResponse
    {
        public ResponseStatus Status { get; set; }
        public string Message { get; set; }
        public string Errors { get; set; }
        public object Result { get; set; }

        public static ActionResponse CreateSuccessResponse(string message, object result = null)
            => new ActionResponse { Message = message, Result = result };

        public static ActionResponse CreateErrorResponse(string code, string errors)
            => new ActionResponse { Status = ResponseStatus.Failure, Message = code, Errors = errors };
    }

    public class ActionResponse<T>
    {
        public ResponseStatus Status { get; set; }
        public string Message { get; set; }
        public string Errors { get; set; }
        public T Result { get; set; }

        public static ActionResponse<T> CreateSuccessResponse(string message, T result = default)
            => new ActionResponse<T> { Message = message, Result = result };

        public static ActionResponse<T> CreateErrorResponse(string code, string errors)
            => new ActionResponse<T> { Status = ResponseStatus.Failure, Message = code, Errors = errors };
    }

    /// <summary>The platform's database, in memory.</summary>
    public static class DataStore
    {
        private static readonly object Gate = new object();
        private static Dictionary<string, List<Dictionary<string, object>>> tables = NewTables();
        private static readonly Dictionary<string, long> LastIds = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        private static Dictionary<string, List<Dictionary<string, object>>> NewTables()
            => new Dictionary<string, List<Dictionary<string, object>>>(StringComparer.OrdinalIgnoreCase);

        public static List<Dictionary<string, object>> Rows(string table, Exp filter = null)
        {
            lock (Gate)
            {
                return tables.TryGetValue(table, out var rows)
                    ? rows.Where(r => filter == null || filter.Matches(r)).Select(r => new Dictionary<string, object>(r, StringComparer.OrdinalIgnoreCase)).ToList()
                    : new List<Dictionary<string, object>>();
            }
        }

        public static long NextId(string table)
        {
            lock (Gate) { LastIds.TryGetValue(table, out long last); return LastIds[table] = last + 1; }
        }

        internal static void Insert(string table, Dictionary<string, object> row)
        {
            lock (Gate)
            {
                if (!tables.TryGetValue(table, out var rows)) tables[table] = rows = new List<Dictionary<string, object>>();
                rows.Add(new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase));
            }
        }

        internal static int Update(string table, Exp where, IDictionary<string, object> values)
        {
            lock (Gate)
            {
                if (!tables.TryGetValue(table, out var rows)) return 0;
                var matched = rows.Where(r => where == null || where.Matches(r)).ToList();
                foreach (var row in matched)
                    foreach (var value in values) row[value.Key] = value.Value;
                return matched.Count;
            }
        }

        internal static Dictionary<string, List<Dictionary<string, object>>> Snapshot()
        {
            lock (Gate) return Copy(tables);
        }

        internal static void Restore(Dictionary<string, List<Dictionary<string, object>>> snapshot)
        {
            lock (Gate) tables = Copy(snapshot);
        }

        private static Dictionary<string, List<Dictionary<string, object>>> Copy(Dictionary<string, List<Dictionary<string, object>>> source)
        {
            var copy = NewTables();
            foreach (var table in source)
                copy[table.Key] = table.Value.Select(r => new Dictionary<string, object>(r, StringComparer.OrdinalIgnoreCase)).ToList();
            return copy;
        }

        // Table name of an entity or info: its query, its __TableName, or its [Table] attribute.
        internal static string TableOf(object item)
        {
            string name = (item as Unibase.Data.Custom.BaseInfo)?.GetQuery()?.TableName
                ?? (item as NBaseInfo)?.GetQuery()?.TableName
                ?? item.GetType().GetProperty("__TableName")?.GetValue(item) as string;
            return name ?? item.GetType().GetCustomAttribute<TableAttribute>()?.Name;
        }

        internal static string PkOf(object entity)
            => entity.GetType().GetProperty("__PkColumn")?.GetValue(entity) as string
               ?? entity.GetType().GetProperty("__Id")?.GetCustomAttribute<ColumnAttribute>()?.Name ?? "__Id";

        private static IEnumerable<PropertyInfo> Columns(Type type)
            => type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                   .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.Name != "__IsNewEntity");

        internal static Dictionary<string, object> ToRow(object entity)
        {
            string pk = PkOf(entity);
            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in Columns(entity.GetType()))
                row[p.Name == "__Id" ? pk : p.Name] = p.GetValue(entity);
            return row;
        }

        internal static T Fill<T>(Dictionary<string, object> row, string pk = null) where T : new()
        {
            var item = new T();
            foreach (var p in Columns(typeof(T)))
            {
                if (!row.TryGetValue(p.Name == "__Id" && pk != null ? pk : p.Name, out object value) || value == null) continue;
                Type target = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                p.SetValue(item, target.IsInstanceOfType(value) ? value : Convert.ChangeType(value, target));
            }
            return item;
        }
    }

    /// <summary>An entity's table: get by key, insert or update, run an update.</summary>
    public class Repository
    {
        public T Get<T>(SelectRequest request, object id) where T : new()
        {
            var probe = new T();
            string pk = DataStore.PkOf(probe);
            var row = DataStore.Rows(DataStore.TableOf(probe), Exp.Eq(pk, id)).FirstOrDefault();
            if (row == null) return default;
            T entity = DataStore.Fill<T>(row, pk);
            if (entity is BaseEntity baseEntity) baseEntity.__IsNewEntity = false;
            return entity;
        }

        public ActionResponse<T> Save<T>(ActionRequest request, T entity)
        {
            string table = DataStore.TableOf(entity), pk = DataStore.PkOf(entity);
            PropertyInfo idProperty = entity.GetType().GetProperty("__Id");
            if (entity is BaseEntity baseEntity && baseEntity.__IsNewEntity)
            {
                object id = idProperty.GetValue(entity);
                if (idProperty.PropertyType == typeof(string) && string.IsNullOrEmpty((string)id))
                    idProperty.SetValue(entity, Guid.NewGuid().ToString());
                else if (idProperty.PropertyType == typeof(long) && (long)id == 0)
                    idProperty.SetValue(entity, DataStore.NextId(table));
                DataStore.Insert(table, DataStore.ToRow(entity));
                baseEntity.__IsNewEntity = false;
            }
            else
            {
                DataStore.Update(table, Exp.Eq(pk, idProperty.GetValue(entity)), DataStore.ToRow(entity));
            }
            return ActionResponse<T>.CreateSuccessResponse("Saved", entity);
        }

        public ActionResponse Execute(ActionRequest request, Update command)
        {
            int count = DataStore.Update(command.TableName, command.Condition, command.Values);
            return count > 0 ? ActionResponse.CreateSuccessResponse("Updated", count)
                             : ActionResponse.CreateErrorResponse("404", "No row matched");
        }
    }
}

namespace Unibase.Platform.Managers
{
    using Unibase.Platform.Data;

    public interface IManager { }

    public abstract class BaseManager : IManager
    {
        protected Repository _repository = new Repository();
        protected Repository _nsRepository = new Repository();

        protected SelectResponse<T> GetSingle<T>(SelectRequest request) where T : new()
            => new SelectResponse<T> { Result = Read<T>(request.Filter()).FirstOrDefault() };

        /// <summary>The rows that the request's filter finds, less deleted ones (statusid 2).</summary>
        protected SelectResponse<List<T>> GetList<T>(SelectRequest request) where T : new()
            => new SelectResponse<List<T>> { Result = Read<T>(request.Filter() & !Exp.Eq("statusid", 2)).ToList() };

        private static IEnumerable<T> Read<T>(Exp filter) where T : new()
            => DataStore.Rows(DataStore.TableOf(new T()), filter).Select(r => DataStore.Fill<T>(r));
    }
}
