/*
 * Implements INotifyPropertyChanged by raising PropertyChanged from either a property name string
 * or a lambda such as () => Title. For the lambda form, the member name is extracted from the
 * expression, so the name follows renames.
 */
namespace Zalrevel.Startup
{
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Reflection;

    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // Copied to a local so that a subscriber removed on another thread between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            string name = GetPropertyName(property);
            NotifyPropertyChanged(name);
        }

        public static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            // Throws InvalidCastException when the lambda body is not a member access, and the
            // check below throws ArgumentException when the member is a field.
            MemberExpression memberExpression = (MemberExpression)property.Body;

            var propertyInfo = memberExpression.Member as PropertyInfo;

            if (propertyInfo == null)
            {
                throw new ArgumentException("The lambda expression 'property' should point to a valid Property");
            }

            return propertyInfo.Name;
        }
    }
}
