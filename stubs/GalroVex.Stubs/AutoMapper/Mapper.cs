// Stand-in for AutoMapper's old static API (no served version has it): a map copies the
// same-named properties, names matched without case, nested objects and lists mapped the same
// way, and members a map ignores are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace AutoMapper
{
    public interface IMemberConfigurationExpression<TSource>
    {
        void Ignore();
    }

    public interface IMappingExpression<TSource, TDestination>
    {
        IMappingExpression<TSource, TDestination> ForMember(Expression<Func<TDestination, object>> destinationMember, Action<IMemberConfigurationExpression<TSource>> memberOptions);
    }

    public class AutoMapperConfigurationException : Exception
    {
        public AutoMapperConfigurationException(string message) : base(message)
        {
        }
    }

    public static class Mapper
    {
        class TypeMap<TSource, TDestination> : IMappingExpression<TSource, TDestination>, IMemberConfigurationExpression<TSource>
        {
            public readonly HashSet<string> Ignored = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string _member;

            public IMappingExpression<TSource, TDestination> ForMember(Expression<Func<TDestination, object>> destinationMember, Action<IMemberConfigurationExpression<TSource>> memberOptions)
            {
                var body = destinationMember.Body is UnaryExpression unary ? unary.Operand : destinationMember.Body;
                _member = ((MemberExpression)body).Member.Name;
                memberOptions(this);
                return this;
            }

            public void Ignore()
            {
                Ignored.Add(_member);
            }
        }

        static readonly Dictionary<Tuple<Type, Type>, HashSet<string>> IgnoredMembers = new Dictionary<Tuple<Type, Type>, HashSet<string>>();

        public static IMappingExpression<TSource, TDestination> CreateMap<TSource, TDestination>()
        {
            var map = new TypeMap<TSource, TDestination>();
            lock (IgnoredMembers)
                IgnoredMembers[Tuple.Create(typeof(TSource), typeof(TDestination))] = map.Ignored;
            return map;
        }

        /// <summary>
        /// Every configured map must name only writable destination members among those it ignores.
        /// </summary>
        public static void AssertConfigurationIsValid()
        {
            // Unlike AutoMapper, which throws when a destination member is neither mapped nor
            // ignored, this stub checks only that each ignored name is a writable property of the
            // destination type.
            lock (IgnoredMembers)
            {
                foreach (var map in IgnoredMembers)
                {
                    foreach (var member in map.Value)
                    {
                        if (map.Key.Item2.GetProperty(member)?.CanWrite != true)
                            throw new AutoMapperConfigurationException(string.Format("{0} has no writable member {1}", map.Key.Item2.Name, member));
                    }
                }
            }
        }

        /// <summary>
        /// Any pair of types maps here by copying properties, whether or not CreateMap was called,
        /// where AutoMapper's static Map throws for a pair with no configured map.
        /// </summary>
        public static TDestination Map<TDestination>(object source)
        {
            return (TDestination)MapValue(source, typeof(TDestination), 0);
        }

        public static TDestination Map<TSource, TDestination>(TSource source)
        {
            return (TDestination)MapValue(source, typeof(TDestination), 0);
        }

        public static TDestination Map<TSource, TDestination>(TSource source, TDestination destination)
        {
            if (source != null)
                CopyProperties(source, destination, 0);
            return destination;
        }

        static readonly object Skip = new object();

        static object MapValue(object value, Type type, int depth)
        {
            if (value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Skip : null;
            if (type.IsInstanceOfType(value))
                return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                try
                {
                    return target.IsEnum ? Enum.Parse(target, value.ToString()) : Convert.ChangeType(value, target);
                }
                catch (Exception)
                {
                    // A value that fails to convert leaves the member unset, where AutoMapper
                    // raises a mapping error.
                    return Skip;
                }
            }
            if (depth > 8 || value is string || target.IsValueType)
                return Skip;
            if (value is IEnumerable items && typeof(IList).IsAssignableFrom(target) && target.IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(target);
                var elementType = target.GetGenericArguments()[0];
                foreach (var item in items)
                {
                    var mapped = MapValue(item, elementType, depth + 1);
                    if (mapped != Skip)
                        list.Add(mapped);
                }
                return list;
            }
            if (value is IEnumerable || target.GetConstructor(Type.EmptyTypes) == null)
                return Skip;
            var destination = Activator.CreateInstance(target);
            CopyProperties(value, destination, depth);
            return destination;
        }

        static void CopyProperties(object source, object destination, int depth)
        {
            HashSet<string> ignored;
            lock (IgnoredMembers)
                IgnoredMembers.TryGetValue(Tuple.Create(source.GetType(), destination.GetType()), out ignored);
            foreach (var property in destination.GetType().GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                if (ignored != null && ignored.Contains(property.Name))
                    continue;
                // Only a property of the same name is read, so there is no flattening such as
                // filling CustomerName from Customer.Name.
                var from = source.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (from == null || !from.CanRead || from.GetIndexParameters().Length > 0)
                    continue;
                var mapped = MapValue(from.GetValue(source), property.PropertyType, depth + 1);
                if (mapped != Skip)
                    property.SetValue(destination, mapped);
            }
        }
    }
}
