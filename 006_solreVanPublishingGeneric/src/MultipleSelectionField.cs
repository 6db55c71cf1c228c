/*
 * A ListBox that keeps its multiple selection in sync with SelectedValue, a comma-separated string
 * of AcceptedValue ids. The selection is loaded from that string when the template is applied, and
 * every later selection change writes the string back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts.Adapter;
using solreVan.Publishing.Contracts;

namespace solreVan.Publishing.Generic
{
    public class MultipleSelectionField : ListBox
    {
        
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register(
         "SelectedValue",
     typeof(string),
     typeof(MultipleSelectionField),
     new UIPropertyMetadata(string.Empty, (s, e) =>
     {
         ((MultipleSelectionField)s).ValueChanged();
     })
 );

        public string SelectedValue
        {
            get { return (string)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        /// <summary>
        /// ItemsSource must hold AcceptedValue items. A null source acts as an empty list.
        /// </summary>
        private IEnumerable<AcceptedValue> _acceptedValues
        {
            get
            {
                if (ItemsSource != null)
                {
                    return (IEnumerable<AcceptedValue>)ItemsSource;
                }
                return new List<AcceptedValue>();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Splitting "a,c" selects the items whose Id is a or c. An empty value splits into one
            // empty id, which matches only an item whose Id is empty.
            var values = (SelectedValue ?? string.Empty).Split(',');
            _acceptedValues.Where(a => values.Any(v => v == a.Id)).Each(v => SelectedItems.Add(v));
        }

        void ValueChanged()
        {
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var ids = new List<string>();
            foreach (AcceptedValue item in SelectedItems)
            {
                ids.Add(item.Id);
            }
            // Ids are joined in SelectedItems order. SelectedValue is written only when the text
            // differs, which avoids a needless property change.
            var newValue = string.Join(",", ids);
            if (newValue != SelectedValue)
            {
                SelectedValue = newValue;
            }
        }
    }
}
