using Brarozo.Shell.Services.Undo;

namespace A {
    /// <summary>
    /// Represents a change on UndoStack
    /// </summary>
    internal class Change : IChange {
        // Fields
        private ChangeType _changeType;
        private object _targetObject;
        private string _targetProperty;
        /// <summary>
        /// Meaning depends on ChangeType: for ChangeProperty it is the property value to write
        /// back, for the three element kinds it is the element itself.
        /// </summary>
        private object _value;
        /// <summary>
        /// Set only for RemoveElement and ChangePosition, from IndexOf when recorded, and used as
        /// the Insert position on restore; AddElement leaves it 0 and removes by value.
        /// </summary>
        private int _index;

        /// <summary>
        /// Constructs a Change instanc
        /// </summary>
        public Change() { }

        // Properties
        /// <summary>
        /// Gets/sets the change type
        /// </summary>
        public ChangeType ChangeType {
            get {
                return _changeType;
            }
            set {
                _changeType = value;
            }
        }

        /// <summary>
        /// Gets/sets the target object
        /// </summary>
        public object TargetObject {
            get {
                return _targetObject;
            }
            set {
                _targetObject = value;
            }
        }

        /// <summary>
        /// Gets/sets the target property
        /// </summary>
        public string TargetProperty {
            get {
                return _targetProperty;
            }
            set {
                _targetProperty = value;
            }
        }

        /// <summary>
        /// Gets/sets the value
        /// </summary>
        public object Value {
            get {
                return _value;
            }
            set {
                _value = value;
            }
        }

        /// <summary>
        /// Gets/sets the index of the added/removed/repositioned item
        /// </summary>
        public int Index {
            get {
                return _index;
            }
            set {
                _index = value;
            }
        }
    }
}
