// Stand-in for Caliburn.Micro (not served here): PropertyChangedBase (3.x shape). No WPF types.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Caliburn.Micro
{
    /// <summary>
    /// Base class for objects that raise PropertyChanged; the event is raised on the UI thread
    /// through <see cref="Execute.OnUIThread"/>.
    /// </summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises PropertyChanged for every property ("").</summary>
        public void Refresh() => NotifyOfPropertyChange(string.Empty);

        public virtual void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged == null)
            {
                return;
            }

            Execute.OnUIThread(() => OnPropertyChanged(new PropertyChangedEventArgs(propertyName)));
        }

        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
            => NotifyOfPropertyChange(GetMemberName(property));

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) => PropertyChanged?.Invoke(this, e);

        internal static string GetMemberName(LambdaExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            Expression body = expression.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }

            if (body is MemberExpression member)
            {
                return member.Member.Name;
            }

            throw new ArgumentException("The expression must name a property or field.", nameof(expression));
        }
    }
}
