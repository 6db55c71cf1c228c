/*
 * Converts between Field and FieldViewModel with the generic mapping helpers, then gives each side
 * its own new AcceptedValues collection of the type it uses.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts.Adapter;

namespace solreVan.Publishing.Generic {
    internal static class MappingUtils {
        public static FieldViewModel ToViewModel( this Field field ) {
            var vm = field.ToViewModel<FieldViewModel>();
            // A new collection is built so adding or removing values on one side leaves the
            // other's list alone; the AcceptedValue items are still shared.
            vm.AcceptedValues = new ObservableCollection<AcceptedValue>( field.AcceptedValues );
            return vm;
        }

        public static Field ToModel( this FieldViewModel field ) {
            var vm = field.ToModel<Field>();
            vm.AcceptedValues = new List<AcceptedValue>( field.AcceptedValues );
            return vm;
        }
    }
}
