/*
 * Raises PropertyChanged from a lambda such as () => Name, taking the member name from the
 * expression tree instead of from a string.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Xamarin.Forms;

namespace DalroNia.ViewModels.Base
{
    public abstract class ExtendedBindableObject : BindableObject
    {
        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var name = GetMemberInfo(property).Name;

            OnPropertyChanged(name);
        }

        private MemberInfo GetMemberInfo(Expression expression)
        {
            MemberExpression operand;
            LambdaExpression lambdaExpression = (LambdaExpression)expression;
            // A UnaryExpression body shows up when a value-type property is boxed to fit Func<T>;
            // its operand holds the member. Any body that is not a member access throws
            // InvalidCastException.
            if (lambdaExpression.Body is UnaryExpression)
            {
                UnaryExpression unaryExpression = (UnaryExpression)(lambdaExpression.Body);
                operand = (MemberExpression)unaryExpression.Operand;
            }
            else
            {
                operand = (MemberExpression)lambdaExpression.Body;
            }
            return operand.Member;
        }
    }
}
