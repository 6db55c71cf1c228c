namespace A
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Change tracking: Track(model) starts watching the model's controlled properties (see ChangeTrackingAttribute and
    /// ControlledPropertyAttribute), and through them every object and collection they hold. Any
    /// change seen sets IsChanged and raises ChangeDetected.
    /// </summary>
    internal class ChangeTrackingService
    {
        private readonly HashSet<object> _watched = new HashSet<object>();
        private readonly Dictionary<object, string[]> _trackedNames = new Dictionary<object, string[]>();

        public event ChangeHandler ChangeDetected;

        /// <summary>
        /// Whether anything watched changed since tracking started.
        /// </summary>
        public bool IsChanged { get; private set; }

        /// <summary>
        /// Starts tracking the model.
        /// </summary>
        public void Track(object model)
        {
            var type = model.GetType();
            var marking = (ChangeTrackingAttribute)type.GetCustomAttributes(typeof(ChangeTrackingAttribute), true).FirstOrDefault() ?? new ChangeTrackingAttribute { IncludeBaseProperties = true };
            var flags = BindingFlags.Public | BindingFlags.Instance | (marking.IncludeBaseProperties ? 0 : BindingFlags.DeclaredOnly);
            var properties = type.GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0 && IsControlled(p, marking.RequireExplicitMarking)).ToArray();
            _trackedNames[model] = properties.Select(p => p.Name).ToArray();
            Watch(model);
            foreach (var property in properties)
            {
                Watch(property.GetValue(model, null));
            }
        }

        private static bool IsControlled(PropertyInfo property, bool requireExplicitMarking)
        {
            var attribute = (ControlledPropertyAttribute)property.GetCustomAttributes(typeof(ControlledPropertyAttribute), false).FirstOrDefault();
            return attribute != null ? !attribute.IsExcluded : !requireExplicitMarking;
        }

        /// <summary>
        /// Watches an object's property changes, a collection's changes and each of its items. A
        /// property of a tracked model that is given a value where it had none is being loaded,
        /// not edited, so that counts as no change; the new value is watched all the same.
        /// </summary>
        private void Watch(object value)
        {
            if (value == null || value is string || !_watched.Add(value)) return;

            var notifier = value as INotifyPropertyChanged;
            if (notifier != null)
            {
                var values = _trackedNames.ContainsKey(value)
                    ? _trackedNames[value].ToDictionary(n => n, n => value.GetType().GetProperty(n).GetValue(value, null))
                    : null;
                notifier.PropertyChanged += (sender, e) =>
                {
                    if (values == null)
                    {
                        Changed(sender);
                        return;
                    }
                    if (!values.ContainsKey(e.PropertyName)) return;
                    var newValue = sender.GetType().GetProperty(e.PropertyName).GetValue(sender, null);
                    var wasEmpty = values[e.PropertyName] == null;
                    values[e.PropertyName] = newValue;
                    Watch(newValue);
                    if (!wasEmpty) Changed(sender);
                };
            }

            var collection = value as INotifyCollectionChanged;
            if (collection != null)
            {
                collection.CollectionChanged += (sender, e) =>
                {
                    if (e.NewItems != null) foreach (var item in e.NewItems) Watch(item);
                    Changed(sender);
                };
            }

            var items = value as IEnumerable;
            if (items != null)
            {
                foreach (var item in items) Watch(item);
            }
        }

        private void Changed(object sender)
        {
            IsChanged = true;
            var handler = ChangeDetected;
            if (handler != null) handler(sender, true);
        }
    }
}
