/*
 * Turns the body of a lambda, made of comparisons joined by && or &, into a JSON-like query string
 * that uses operator tokens such as $and, $lt and $ne. BuildQueryFromExpression passes the body to
 * ParseExpression, which sends And nodes to BuildAndQuery and every other node to BuildQuery;
 * BuildAndQuery parses both of its sides again. BuildQuery turns the left side into a quoted,
 * dotted member path and the right side into a constant, and evaluates captured variables or
 * computed values first. The static token tables are filled once, in the static constructor, and
 * are only read after that.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace Telerik.TestStudio.Shared.Storage.Cloud
{
    public class CloudStorageQueryBuilder
    {
        /// <summary>
        /// Wraps a value evaluated at run time as the ConstantExpression used for the right side.
        /// </summary>
        private readonly CloudStorageQueryValueFormatter _valueFormatter = new CloudStorageQueryValueFormatter();
        /// <summary>
        /// The doubled braces escape literal braces, so Format(keyValueFormat, "$lt", 5) gives "{
        /// $lt : 5 }".
        /// </summary>
        private readonly string keyValueFormat = "{{ {0} : {1} }}";

        private static readonly Dictionary<ExpressionType, string> _operatorTokens;
        private static readonly Dictionary<ExpressionType, string> _conditionalTokens;
        static CloudStorageQueryBuilder()
        {
            _operatorTokens = new Dictionary<ExpressionType, string>();
            _conditionalTokens = new Dictionary<ExpressionType, string>();
            // Both & and && map to $and, so they produce the same query.
            _conditionalTokens[ExpressionType.And] = "$and";
            _conditionalTokens[ExpressionType.AndAlso] = "$and";
            // Equal has no entry here, so an equality check takes the plain key-value form in
            // BuildQuery.
            _operatorTokens[ExpressionType.NotEqual] = "$ne";
            _operatorTokens[ExpressionType.LessThan] = "$lt";
            _operatorTokens[ExpressionType.LessThanOrEqual] = "$lte";
            _operatorTokens[ExpressionType.GreaterThan] = "$gt";
            _operatorTokens[ExpressionType.GreaterThanOrEqual] = "$gte";
        }

        // only value member expressions with && supported for now.
        private string ParseExpression(BinaryExpression binaryExpression, Dictionary<string, string> memberInjectionTokens)
        {
            switch(binaryExpression.NodeType)
            {
                case ExpressionType.AndAlso:
                case ExpressionType.And:
                    BinaryExpression leftExpression = binaryExpression.Left as BinaryExpression;
                    BinaryExpression rightExpression = binaryExpression.Right as BinaryExpression;
                    // Each side is parsed recursively, so a && b && c, which nests as (a && b) &&
                    // c, gives { $and : [ { $and : [ a, b ] }, c ] }.
                    return BuildAndQuery(binaryExpression.NodeType, leftExpression, rightExpression, memberInjectionTokens);
                default:
                    return BuildQuery(binaryExpression, memberInjectionTokens);
            }
        }

        private string BuildAndQuery(ExpressionType conditionalType, BinaryExpression leftExpression,
            BinaryExpression rightExpression, Dictionary<string, string> memberInjectionTokens)
        {
            string token;
            if(_conditionalTokens.TryGetValue(conditionalType, out token))
            {
                string left = ParseExpression(leftExpression, memberInjectionTokens);
                string right = ParseExpression(rightExpression, memberInjectionTokens);
                // The two sides become a two-item array, and that array is the value of the $and
                // key.
                string expression = string.Format("[ {0}, {1} ]", left, right);
                string conditionComparison = string.Format(keyValueFormat, token, expression);
                return conditionComparison;
            }

            return string.Empty;
        }

        private string BuildQuery(BinaryExpression binaryExpression, Dictionary<string, string> memberInjectionTokens)
        {
            var leftExpression = binaryExpression.Left;
            ConstantExpression rightExpression = binaryExpression.Right as ConstantExpression;

            string operatorToken;
            if(rightExpression == null)
            {
                // A captured local shows up as a member access on a closure object, so it is read
                // here to get its current value.
                var evaluatedConstant = EvaluateToConstant(binaryExpression.Right);
                rightExpression = _valueFormatter.FormatValueAsConstant(evaluatedConstant);
            }

            ExpressionType expressionType = binaryExpression.NodeType;
            bool operatorFound = _operatorTokens.TryGetValue(expressionType, out operatorToken);

            StringBuilder leftValueBuilder = new StringBuilder();
            // A comparison against the lambda parameter itself uses the parameter's name as the
            // key.
            if(leftExpression is ParameterExpression)
            {
                leftValueBuilder.Append(((ParameterExpression)leftExpression).Name);
            }
            else
            {
                string dynamicMemberToken = "";
                // The member chain is walked from the outermost member inward, and each name is
                // prepended. Each link between members gets a "{0}." placeholder, and every
                // placeholder is filled with the same injection token, or with nothing if there is
                // none.
                while(leftExpression != null)
                {
                    if(!(leftExpression is MemberExpression))
                    {
                        break;
                    }

                    MemberExpression memberExpression = leftExpression as MemberExpression;
                    leftValueBuilder.Insert(0, memberExpression.Member.Name);

                    leftExpression = memberExpression.Expression;
                    if(leftExpression.NodeType == ExpressionType.MemberAccess)
                    {
                        leftValueBuilder.Insert(0, "{0}.");
                    }
                    else if (memberInjectionTokens != null && memberInjectionTokens.TryGetValue(memberExpression.Member.Name, out dynamicMemberToken))
                    {
                        dynamicMemberToken = dynamicMemberToken.Insert(0, ".");
                    }
                }

                var pathFormat = leftValueBuilder.ToString();
                leftValueBuilder.Clear();
                leftValueBuilder.Append(String.Format(pathFormat, dynamicMemberToken));
            }

            // The path becomes a quoted JSON key; for example, x.A.B becomes "A.B".
            string leftValue = "\"" + leftValueBuilder.ToString() + "\"";
            object rightValue = rightExpression.Value;
            if(rightExpression.Type.Equals(typeof(string)))
            {
                // Strings are escaped and quoted as JSON, so ab"c becomes "ab\"c".
                rightValue = JsonConvert.ToString(rightValue as string);
            }

            if(rightExpression.Type.Equals(typeof(bool)))
            {
                // Boolean.ToString gives True or False, so it is lowercased to the JSON literals
                // true and false.
                rightValue = rightValue.ToString().ToLower();
            }

            if(operatorFound)
            {
                // With an operator, Age > 5 becomes { "Age" : { $gt : 5 } }.
                string comparison = string.Format(keyValueFormat, operatorToken, rightValue);
                string conditionComparison = string.Format(keyValueFormat, leftValue, comparison);
                return conditionComparison;
            }

            // Without an operator token, Age == 5 becomes { "Age" : 5 }.
            string valueComparison = string.Format(keyValueFormat, leftValue, rightValue);
            return valueComparison;
        }

        /// <summary>
        /// Reads the current value of a member access from the field or property of the object
        /// that owns it; any other expression, such as a conversion or a method call, is compiled
        /// and run as a whole.
        /// </summary>
        private object EvaluateToConstant(Expression expression)
        {
            var member = expression as MemberExpression;
            if(member == null)
            {
                return Expression.Lambda(expression).Compile().DynamicInvoke();
            }
            // A static member has no owner.
            object owner = null;

            if(member.Expression != null)
            {
                // An owner that is itself a member access, as in local.Property, is evaluated first.
                var ownerConstant = member.Expression as ConstantExpression;
                owner = ownerConstant != null ? ownerConstant.Value : EvaluateToConstant(member.Expression);
            }

            // A MemberExpression only ever refers to a field or a property, so the else branch
            // handles properties.
            if(member.Member.MemberType == MemberTypes.Field)
            {
                return ((FieldInfo)member.Member).GetValue(owner);
            }
            else
            {
                return ((PropertyInfo)member.Member).GetValue(owner, null);
            }
        }

        /// <summary>
        /// memberInjectionTokens maps a root member name to a segment inserted after it. For
        /// example, x =&gt; x.Meta.Id == 3 with Meta mapped to v gives { "Meta.v.Id" : 3 }.
        /// </summary>
        public string BuildQueryFromExpression<T, TResult>(Expression<Func<T, TResult>> lambdaExpression,  Dictionary<string, string> memberInjectionTokens = null)
        {
            var binaryExpression = lambdaExpression.Body as BinaryExpression;
            return ParseExpression(binaryExpression, memberInjectionTokens);
        }
    }
}
