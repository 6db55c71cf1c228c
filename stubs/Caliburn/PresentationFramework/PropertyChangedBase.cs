// Stand-in for Caliburn v1 (Caliburn.PresentationFramework): property change notification base.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Caliburn.PresentationFramework
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public virtual void NotifyOfPropertyChange(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            var body = property.Body as UnaryExpression;
            var member = (MemberExpression)(body != null ? body.Operand : property.Body);
            NotifyOfPropertyChange(member.Member.Name);
        }
    }
}
