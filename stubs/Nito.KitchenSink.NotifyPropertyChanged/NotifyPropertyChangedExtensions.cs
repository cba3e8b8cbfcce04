// Stand-in for Nito.KitchenSink.NotifyPropertyChanged: only the SubscribeToPropertyChanged
// extension that the bootstrapper application calls.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Nito.KitchenSink.NotifyPropertyChanged
{
    public static class NotifyPropertyChangedExtensions
    {
        /// <summary>
        /// Calls handler with the source each time the named property changes.
        /// </summary>
        public static void SubscribeToPropertyChanged<T, TProperty>(this T source, Expression<Func<T, TProperty>> property, Action<T> handler)
            where T : INotifyPropertyChanged
        {
            string propertyName = ((MemberExpression)property.Body).Member.Name;
            source.PropertyChanged += (sender, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyName)
                {
                    handler(source);
                }
            };
        }
    }
}
