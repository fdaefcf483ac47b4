using System;
using System.Linq.Expressions;

namespace Dalmemex.Common.Reflection
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// Name of the property in an expression such as () => Status.
        /// </summary>
        public static string GetPropertyNameFromExpression<T>(Expression<Func<T>> property)
        {
            var body = property.Body as MemberExpression;
            if (body == null)
            {
                throw new ArgumentException("Выражение должно указывать на свойство", "property");
            }
            return body.Member.Name;
        }
    }
}
