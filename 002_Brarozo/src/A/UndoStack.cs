using Fasterflect;
using Brarozo.Shell.Services.Undo;
using solreVan.Core.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace A {
    /// <summary>
    /// Represents the undo stack for Brarozo Service
    /// </summary>
    internal class UndoStack {
        // Fields
        private readonly Checkpoint _undoStack = new Checkpoint();
        private readonly Checkpoint _redoStack = new Checkpoint();
        private Checkpoint _checkpoint;
        private bool _isEnabled;

        /// <summary>
        /// Constructs a UndoStack instance
        /// </summary>
        public UndoStack() {
            IsEnabled = true;
        }

        // Events
        /// <summary>
        /// Raised when the undo or redo stack changes
        /// </summary>
        public event EventHandler<UndoStackChangedEventArgs> UndoStackChanged;

        // Methods
        /// <summary>
        /// Registers a change of a property while undo stack is listening
        /// </summary>
        /// <typeparam name="T">The owner type</typeparam>
        /// <typeparam name="TResult">The property type</typeparam>
        /// <param name="instance">The owner of the property</param>
        /// <param name="property">The path which leads to the property being changed</param>
        public void RegisterChange<T, TResult>(T instance, Expression<Func<TResult>> property) where T : class {
            // Reads the property's current value now, so this overload must be called before the
            // property is assigned; that value is what undo restores.
            RegisterChange(instance, property, instance.GetPropertyValue(AppUtils.Name(property)));
        }

        /// <summary>
        /// Registers a change of a property while undo stack is not listening
        /// </summary>
        /// <typeparam name="T">The owner type</typeparam>
        /// <typeparam name="TResult">The property type</typeparam>
        /// <param name="instance">The owner of the property</param>
        /// <param name="property">The path which leads to the property being changed</param>
        /// <param name="oldValue">The change's old value being changed</param>
        public void RegisterChange<T, TResult>(T instance, Expression<Func<TResult>> property, object oldValue) where T : class {
            // Returns false while listening is off, so changes made during ListenWhile or a
            // restore are not recorded; null arguments only throw while listening.
            var isEnabled = VerifyNotNullCollection( 
                new Tuple<object, string>(instance, "instance"),
                new Tuple<object, string>(property, "property")
            );
            if (!isEnabled) return;

            var name = AppUtils.Name(property);
            ChangeProperty(_checkpoint ?? _undoStack, instance, name, oldValue);
            // Outside a checkpoint a new change invalidates redo history at once; inside one, redo
            // is cleared only when a non-empty batch is closed.
            if (_checkpoint == null) ClearRedoStack();
        }

        /// <summary>
        /// Registers an element being added to a collection while undo stack is not listening
        /// </summary>
        /// <typeparam name="T">The item type</typeparam>
        /// <param name="collection">The collection being changed</param>
        /// <param name="element">The element being added to the collection</param>
        public void RegisterAdd<T>(Collection<T> collection, object element) {
            var isEnabled = VerifyNotNullCollection( 
                new Tuple<object, string>(collection, "collection")
            );
            if (!isEnabled) return;

            AddElement(_checkpoint ?? _undoStack, collection, element);
            if (_checkpoint == null) ClearRedoStack();
        }

        /// <summary>
        /// Registers an element being removed from a collection while undo stack is not
        /// listening
        /// </summary>
        /// <typeparam name="T">The item type</typeparam>
        /// <param name="collection">The collection being changed</param>
        /// <param name="element">The element being removed from the collection</param>
        public void RegisterRemove<T>(Collection<T> collection, object element) {
            var isEnabled = VerifyNotNullCollection(
                new Tuple<object, string>(collection, "collection")
            );
            if (!isEnabled) return;

            // The element's index is read here, so call this before removing it; an element
            // already gone gives IndexOf -1.
            RemoveElement(_checkpoint ?? _undoStack, collection, element);
            if (_checkpoint == null) ClearRedoStack();
        }

        /// <summary>
        /// Registers an element being repositioned in a collection while undo stack is not
        /// listening
        /// </summary>
        /// <typeparam name="T">The item type</typeparam>
        /// <param name="collection">The collection being changed</param>
        /// <param name="element">The element being repositioned in the collection</param>
        public void RegisterReposition<T>(Collection<T> collection, object element) {
            var isEnabled = VerifyNotNullCollection(
                new Tuple<object, string>(collection, "collection")
            );
            if (!isEnabled) return;

            // The current index is stored as the position undo moves the element back to, so call
            // this before moving it.
            RepositionElement(_checkpoint ?? _undoStack, collection, element);
            if (_checkpoint == null) ClearRedoStack();
        }

        /// <summary>
        /// Entering a checkpoint
        /// </summary>
        public void EnterCheckpoint() {
            // Only one checkpoint can be open at a time, so batches never nest.
            if (_checkpoint != null) throw new InvalidOperationException("Another checkpoint has been entered");
            EnterNullCheckpoint();
        }

        /// <summary>
        /// Removes the last registered change from the undo stack
        /// </summary>
        public void CancelCheckpoint() {
            if (_checkpoint != null) throw new InvalidOperationException("Can not cancel while a checkpoint has been entered");
            // Discards the newest undo entry without restoring it; an empty undo stack makes Pop
            // throw InvalidOperationException.
            var checkpoint = _undoStack.Pop();
        }

        /// <summary>
        /// Executes an action and registers it as a batch change
        /// </summary>
        /// <param name="action">The action to be invoked</param>
        public void ExecuteCheckpoint(Action action) {
            var isEnabled = VerifyNotNullCollection(
                new Tuple<object, string>(action, "action")
            );
            // While listening is off, this returns without invoking the action.
            if (!isEnabled) return;

            EnterCheckpoint();
            try {
                action.Invoke();
            }
            finally {
                // The finally closes the checkpoint even if the action throws, keeping what was
                // recorded before the exception as one batch; an empty batch is dropped and redo
                // kept.
                if (ExitCheckpoint(_undoStack)) ClearRedoStack();
            }
        }

        /// <summary>
        /// Exiting a checkpoint
        /// </summary>
        public void EndCheckpoint() {
            // Must follow EnterCheckpoint, since ExitCheckpoint reads the open batch.
            if (ExitCheckpoint(_undoStack)) ClearRedoStack();
        }

        /// <summary>
        /// Executes an action without registering its changes on undo stack
        /// </summary>
        /// <param name="action">The action to be invoked</param>
        public void ListenWhile(Action action) {
            // Recording is off during the action and is afterwards always set back to true, not to
            // its earlier value.
            IsEnabled = false;
            try {
                action.Invoke();
            } finally {
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Undo
        /// </summary>
        public void Undo() {
            if (!DoesUndo) throw new InvalidOperationException("Can not undo null stack");
            if (_checkpoint != null) throw new InvalidOperationException("Another checkpoint has been entered");
            var change = _undoStack.Pop();
            // Restore empties a batch as it pops it, so a copy is taken first for the event.
            // Copying a Stack reverses it: a batch pushed a, b, c enumerates c, b, a, so the copy
            // has a on top.
            var stack = (change is Checkpoint) ?
                new Checkpoint((Checkpoint)change) : change;
            // true sends the inverse change to the redo stack.
            Restore(change, true);
            RaiseStackChanged(stack);
        }

        /// <summary>
        /// Redo
        /// </summary>
        public void Redo() {
            if (!DoesRedo) throw new InvalidOperationException("Can not redo null stack");
            if (_checkpoint != null) throw new InvalidOperationException("Another checkpoint has been entered");
            var change = _redoStack.Pop();
            var stack = change is Checkpoint ?
                new Checkpoint((Checkpoint)change) : change;
            // false sends the inverse change back to the undo stack.
            Restore(change, false);
            RaiseStackChanged(stack);
        }

        // Properties
        /// <summary>
        /// Gets whether undo stack has changes
        /// </summary>
        public bool DoesUndo {
            get {
                return _undoStack.Count > 0;
            }
        }

        /// <summary>
        /// Gets whether redo stack has changes
        /// </summary>
        public bool DoesRedo {
            get {
                return _redoStack.Count > 0;
            }
        }

        /// <summary>
        /// Gets number of changes on undo stack
        /// </summary>
        public int UndoLevels {
            get {
                return _undoStack.Count;
            }
        }

        /// <summary>
        /// Gets number of changes on redo stack
        /// </summary>
        public int RedoLevels {
            get {
                return _redoStack.Count;
            }
        }

        /// <summary>
        /// Gets/sets whether undo stack is listening to new operations
        /// </summary>
        public bool IsEnabled {
            get {
                return _isEnabled;
            }
            set {
                _isEnabled = value;
            }
        }

        /// <summary>
        /// Clears the undo and redo stack
        /// </summary>
        public void Clear() {
            _undoStack.Clear();
            _redoStack.Clear();
            _checkpoint = null;
            IsEnabled = true;
            // Also drops any open checkpoint and turns listening back on.
            RaiseStackChanged();
        }

        private void Restore(IChange change, bool isUndo) {
            if (change.ChangeType == ChangeType.Batch) {
                // Inverse changes gather in a fresh checkpoint, pushed as one batch onto the
                // opposite stack; callers have already checked that no checkpoint is open.
                EnterCheckpoint();
                try {
                    var checkpoint = (Checkpoint)change;
                    while (checkpoint.Count > 0) {
                        // Every inner entry is a plain Change because batches never nest. Inverses
                        // are recorded newest first, so the new batch replays the original changes
                        // oldest first.
                        var innerChange = (Change)checkpoint.Pop();
                        // With a checkpoint open the flag is irrelevant: inverses go into
                        // _checkpoint.
                        Restore(innerChange, true);
                    }
                } finally {
                    ExitCheckpoint(isUndo ? _redoStack : _undoStack);
                }
            } else {
                // Each branch records the inverse before applying the change, then applies it
                // inside ListenWhile so registrations made by setters or collections are ignored.
                var stack = _checkpoint ?? (isUndo ? _redoStack : _undoStack);
                var target = (Change)change;
                switch (target.ChangeType) {
                    case ChangeType.ChangeProperty:
                        ChangeProperty(stack, target.TargetObject, target.TargetProperty,
                            target.TargetObject.GetPropertyValue(target.TargetProperty));
                        ListenWhile(() => target.TargetObject.SetPropertyValue(target.TargetProperty, target.Value));
                        break;
                    case ChangeType.AddElement:
                        RemoveElement(stack, target.TargetObject, target.Value);
                        // The type array selects the Remove(T) overload, using the item type of the
                        // Collection<T> the runtime type derives from. The inverse was recorded
                        // first, capturing the element's index before removal.
                        ListenWhile(() => target.TargetObject.CallMethod("Remove",
                            new[] { CollectionItemType(target.TargetObject) }, target.Value));
                        break;
                    case ChangeType.RemoveElement:
                        AddElement(stack, target.TargetObject, target.Value);
                        // The element goes back at the index it had when its removal was
                        // registered.
                        ListenWhile(() => target.TargetObject.CallMethod("Insert", target.Index, target.Value));
                        break;
                    case ChangeType.ChangePosition:
                        var collection = target.TargetObject;
                        var element = target.Value;
                        RepositionElement(stack, collection, element);
                        // Index applies after removal. Example: [a, b, c], b registered at 1 then
                        // moved to give [a, c, b]; undo records 2, removes b giving [a, c],
                        // inserts at 1 giving [a, b, c].
                        ListenWhile(() => {
                            collection.CallMethod("Remove", element);
                            collection.CallMethod("Insert", target.Index, element);
                        });
                        break;
                }
            }
        }

        private void ChangeProperty(Checkpoint checkpoint, object targetObject, string targetPropertyName, object oldValue) {
            checkpoint.Push(new Change {
                ChangeType = ChangeType.ChangeProperty,
                TargetObject = targetObject,
                TargetProperty = targetPropertyName,
                Value = oldValue
            });
        }

        private void AddElement(Checkpoint checkpoint, object targetCollection, object newElement) {
            checkpoint.Push(new Change {
                ChangeType = ChangeType.AddElement,
                TargetObject = targetCollection,
                Value = newElement
            });
        }

        private void RemoveElement(Checkpoint checkpoint, object targetCollection, object targetElement) {
            var change = new Change {
                ChangeType = ChangeType.RemoveElement,
                TargetObject = targetCollection,
                Value = targetElement
            };
            change.Index = (int)targetCollection.CallMethod("IndexOf", targetElement);
            checkpoint.Push(change);
        }

        private void RepositionElement(Checkpoint checkpoint, object targetCollection, object targetElement) {
            var change = new Change {
                ChangeType = ChangeType.ChangePosition,
                TargetObject = targetCollection,
                Value = targetElement
            };
            change.Index = (int)targetCollection.CallMethod("IndexOf", targetElement);
            checkpoint.Push(change);
        }

        private void EnterNullCheckpoint() {
            _checkpoint = new Checkpoint();
        }

        private static Type CollectionItemType(object collection) {
            var type = collection.GetType();
            while (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(Collection<>))
                type = type.BaseType;
            return type.GetGenericArguments()[0];
        }

        /// <summary>
        /// An empty batch is discarded and false returned, so callers keep redo and raise no event;
        /// either way no checkpoint remains open.
        /// </summary>
        private bool ExitCheckpoint(Checkpoint checkpoint) {
            if (_checkpoint.Count > 0) {
                checkpoint.Push(_checkpoint);
                _checkpoint = null;
                return true;
            }
            _checkpoint = null;
            return false;
        }

        private bool VerifyNotNullCollection(params Tuple<object, string>[] arguments) {
            // Checked before the nulls, so null arguments pass silently while listening is off.
            if (!IsEnabled) return false;
            foreach (var argument in arguments.Where(argument => argument.Item1 == null))
                throw new ArgumentNullException(argument.Item2);
            return true;
        }

        private void ClearRedoStack() {
            _redoStack.Clear();
            RaiseStackChanged();
        }

        /// <summary>
        /// Registrations and Clear pass no change; Undo and Redo pass the restored change.
        /// </summary>
        private void RaiseStackChanged(IChange lastRestoredChange = null) {
            if (UndoStackChanged != null)
                UndoStackChanged(this, new UndoStackChangedEventArgs {
                    LastRestoredChange = lastRestoredChange
                });
        }
    }
}
