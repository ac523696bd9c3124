// Stand-in for the FreeSql ORM (not served here): an in-memory store with only the members that
// Selnevio.SystemAuthorization.Entities calls. Rows are kept per entity type, in insert order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using FreeSql;
using FreeSql.DataAnnotations;

public interface IFreeSql
{
    MemorySelect<T> Select<T>() where T : class;
    MemoryInsert<T> Insert<T>(T source) where T : class;
    MemoryInsert<T> Insert<T>(T[] source) where T : class;
    MemoryInsert<T> Insert<T>(List<T> source) where T : class;
    /// <summary>Runs the action; when it throws, every table is put back as it was and the error rethrown.</summary>
    void Transaction(Action handler);
}

namespace FreeSql
{
    /// <summary>The way to create the stand-in: new MemoryFreeSql().</summary>
    public class MemoryFreeSql : IFreeSql
    {
        internal Dictionary<Type, List<object>> Tables = new Dictionary<Type, List<object>>();
        internal Dictionary<Type, int> Identities = new Dictionary<Type, int>();
        private readonly object lockObj = new object();

        internal List<object> Table(Type type)
        {
            if (!Tables.TryGetValue(type, out var rows)) Tables[type] = rows = new List<object>();
            return rows;
        }

        public MemorySelect<T> Select<T>() where T : class => new MemorySelect<T>(Table(typeof(T)).Cast<T>());
        public MemoryInsert<T> Insert<T>(T source) where T : class => new MemoryInsert<T>(this, new List<T> { source });
        public MemoryInsert<T> Insert<T>(T[] source) where T : class => new MemoryInsert<T>(this, source.ToList());
        public MemoryInsert<T> Insert<T>(List<T> source) where T : class => new MemoryInsert<T>(this, source);

        public void Transaction(Action handler)
        {
            lock (lockObj)
            {
                var tables = Tables.ToDictionary(t => t.Key, t => t.Value.ToList());
                var identities = Identities.ToDictionary(t => t.Key, t => t.Value);
                try
                {
                    handler();
                }
                catch
                {
                    Tables = tables;
                    Identities = identities;
                    throw;
                }
            }
        }
    }

    public class MemorySelect<T> where T : class
    {
        private IEnumerable<T> rows;
        internal MemorySelect(IEnumerable<T> rows) { this.rows = rows; }

        public MemorySelect<T> Where(Expression<Func<T, bool>> exp)
        {
            rows = rows.Where(exp.Compile());
            return this;
        }
        public List<T> ToList() => rows.ToList();
        public List<TReturn> ToList<TReturn>(Expression<Func<T, TReturn>> select) => rows.Select(select.Compile()).ToList();
        public T ToOne() => rows.FirstOrDefault();
    }

    public class MemoryInsert<T> where T : class
    {
        private readonly MemoryFreeSql db;
        private readonly List<T> source;
        internal MemoryInsert(MemoryFreeSql db, List<T> source) { this.db = db; this.source = source; }

        /// <summary>Stores the rows, giving each [Column(IsIdentity = true)] property the next number.</summary>
        public List<T> ExecuteInserted()
        {
            var identity = typeof(T).GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ColumnAttribute>()?.IsIdentity == true);
            foreach (var row in source)
            {
                if (identity != null)
                {
                    db.Identities.TryGetValue(typeof(T), out var last);
                    db.Identities[typeof(T)] = ++last;
                    identity.SetValue(row, Convert.ChangeType(last, identity.PropertyType));
                }
                // Rows are stored as given, with no check of [Column(IsPrimary = true)] or a
                // unique [Index], so this stub keeps a duplicate key that a real database under
                // FreeSql would reject.
                db.Table(typeof(T)).Add(row);
            }
            return source;
        }
        public int ExecuteAffrows() => ExecuteInserted().Count;
    }
}

namespace FreeSql.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public bool IsIdentity { get; set; }
        public bool IsPrimary { get; set; }
        public int StringLength { get; set; }
        public bool IsNullable { get; set; }
        public string DbType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IndexAttribute : Attribute
    {
        public IndexAttribute(string name, string fields, bool isUnique = false)
        {
            Name = name; Fields = fields; IsUnique = isUnique;
        }
        public string Name { get; }
        public string Fields { get; }
        public bool IsUnique { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public bool DisableSyncStructure { get; set; }
    }
}
