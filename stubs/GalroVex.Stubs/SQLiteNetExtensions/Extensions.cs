// Stand-in for the parts of SQLiteNetExtensions that src/SQLiteNetExtensions does not vendor: reading and
// writing the OneToOne and OneToMany relations the models declare.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using SQLite.Net.Async;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReflectionExtensions
    {
        public static T GetAttribute<T>(this PropertyInfo property) where T : Attribute
        {
            return property.GetCustomAttribute<T>(true);
        }
    }

    public static class ReadOperations
    {
        /// <summary>
        /// The property on the owner that holds the key of a OneToOne: the one the attribute names,
        /// else the one marked as a foreign key to the related type.
        /// </summary>
        internal static PropertyInfo OwnKey(Type owner, PropertyInfo relation)
        {
            var named = relation.GetAttribute<OneToOneAttribute>()?.ForeignKey;
            if (named != null)
                return owner.GetProperty(named);
            return owner.GetProperties().FirstOrDefault(p => p.GetAttribute<ForeignKeyAttribute>()?.ForeignType == relation.PropertyType);
        }

        /// <summary>
        /// The property on the related type that holds the owner's key (for a OneToMany, or a
        /// OneToOne whose key sits on the other side).
        /// </summary>
        internal static PropertyInfo InverseKey(Type owner, Type related)
        {
            return related.GetProperties().FirstOrDefault(p =>
            {
                var target = p.GetAttribute<ForeignKeyAttribute>()?.ForeignType;
                return target != null && target.IsAssignableFrom(owner);
            });
        }

        internal static Type ElementType(Type listType)
        {
            return listType.IsArray ? listType.GetElementType() : listType.GetGenericArguments()[0];
        }

        static object Id(object element)
        {
            return element.GetType().GetProperty("Id").GetValue(element);
        }

        static Task<List<object>> RowsAsync(SQLiteAsyncConnection conn, Type type, string column, object value)
        {
            return conn.RunAsync(c =>
            {
                var map = SQLiteAsyncConnection.Map(c, type);
                return c.Query(map, string.Format("select * from \"{0}\" where \"{1}\" = ?", map.TableName, column), value);
            });
        }

        public static async Task GetChildAsync<T>(this SQLiteAsyncConnection conn, T element, Expression<Func<T, object>> propertyExpression, bool recursive = false)
        {
            var body = propertyExpression.Body is UnaryExpression unary ? unary.Operand : propertyExpression.Body;
            await conn.GetChildAsync(element, (PropertyInfo)((MemberExpression)body).Member);
        }

        /// <summary>
        /// A TextBlob property is left unset here, since only OneToMany and OneToOne are read;
        /// SQLiteNetExtensions fills a TextBlob property by deserialising the text property it
        /// names.
        /// </summary>
        public static async Task GetChildAsync(this SQLiteAsyncConnection conn, object element, PropertyInfo relation)
        {
            var owner = element.GetType();
            if (relation.GetAttribute<OneToManyAttribute>() != null)
            {
                var childType = ElementType(relation.PropertyType);
                var key = InverseKey(owner, childType);
                if (key == null)
                    return;
                var rows = await RowsAsync(conn, childType, key.Name, Id(element));
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(childType));
                foreach (var row in rows)
                    list.Add(row);
                relation.SetValue(element, list);
            }
            else if (relation.GetAttribute<OneToOneAttribute>() != null)
            {
                var ownKey = OwnKey(owner, relation);
                List<object> rows;
                if (ownKey != null)
                {
                    var value = ownKey.GetValue(element);
                    rows = value == null ? new List<object>() : await RowsAsync(conn, relation.PropertyType, "Id", value);
                }
                else
                {
                    var key = InverseKey(owner, relation.PropertyType);
                    if (key == null)
                        return;
                    rows = await RowsAsync(conn, relation.PropertyType, key.Name, Id(element));
                }
                relation.SetValue(element, rows.FirstOrDefault());
            }
        }

        /// <summary>
        /// The recursive flag is ignored in this stub, here and in GetWithChildrenAsync, so only
        /// the element's own relations are loaded; in SQLiteNetExtensions, recursive true also
        /// loads the relations of the children it reads.
        /// </summary>
        public static async Task GetChildrenAsync<T>(this SQLiteAsyncConnection conn, T element, bool recursive = false)
        {
            foreach (var relation in element.GetType().GetProperties().Where(p => p.GetAttribute<OneToOneAttribute>() != null || p.GetAttribute<OneToManyAttribute>() != null))
            {
                await conn.GetChildAsync(element, relation);
            }
        }

        public static async Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection conn, object id, bool recursive = false) where T : new()
        {
            var element = await conn.GetAsync<T>(id);
            await conn.GetChildrenAsync(element, recursive);
            return element;
        }
    }

    public static class WriteOperations
    {
        /// <summary>
        /// Stores the keys of the related objects the element holds, then the element itself.
        /// </summary>
        public static async Task UpdateWithChildrenAsync<T>(this SQLiteAsyncConnection conn, T element)
        {
            var owner = element.GetType();
            var id = owner.GetProperty("Id").GetValue(element);
            // The text property of a TextBlob is not written here, because only OneToMany and
            // OneToOne relations are stored; SQLiteNetExtensions serialises the TextBlob object
            // into that text property before updating.
            foreach (var relation in owner.GetProperties())
            {
                var related = relation.GetAttribute<OneToManyAttribute>() != null || relation.GetAttribute<OneToOneAttribute>() != null ? relation.GetValue(element) : null;
                if (related == null)
                    continue;
                var ownKey = relation.GetAttribute<OneToOneAttribute>() != null ? ReadOperations.OwnKey(owner, relation) : null;
                if (ownKey != null)
                {
                    var relatedId = related.GetType().GetProperty("Id").GetValue(related);
                    if (relatedId == null || ownKey.PropertyType.IsInstanceOfType(relatedId))
                        ownKey.SetValue(element, relatedId);
                    continue;
                }
                var children = related as IEnumerable ?? new[] { related };
                var childType = related is IEnumerable ? ReadOperations.ElementType(relation.PropertyType) : relation.PropertyType;
                var key = ReadOperations.InverseKey(owner, childType);
                if (key == null)
                    continue;
                foreach (var child in children)
                {
                    key.SetValue(child, id);
                    await conn.RunAsync(c =>
                    {
                        var map = SQLite.Net.Async.SQLiteAsyncConnection.Map(c, childType);
                        return c.Execute(string.Format("update \"{0}\" set \"{1}\" = ? where \"Id\" = ?", map.TableName, key.Name), id, child.GetType().GetProperty("Id").GetValue(child));
                    });
                }
            }
            await conn.UpdateAsync(element);
        }
    }
}
