/*
 * Replaces each default(T) node in a visited expression tree with a constant holding the stored
 * value, typed as that node's type.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization.Json;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;

namespace DorsaLix
{
    public class IdConstantVisitor : ExpressionVisitor
    {
        private readonly Object _value;

        public IdConstantVisitor(object value) => _value = value;

        /// <summary>
        /// Expression.Constant throws ArgumentException if the stored value is not assignable to
        /// node.Type, such as a string for default(int).
        /// </summary>
        protected override Expression VisitDefault(DefaultExpression node)
            => Expression.Constant(_value, node.Type);
    }
}
