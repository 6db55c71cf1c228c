/*
 * View model for one captured screen in a document. It stores the capture rectangle, the
 * application window rectangle, the full screen size, a relative screenshot file name and an
 * observable list of annotations, and these are what get serialized. Whenever that list changes,
 * the new items get this screen as their parent, the parent DocumentViewModel renumbers the tree
 * steps, and Annotations and Actions are re-announced. Ordering, capture mode, paths, selection,
 * deletion and moving all delegate to Parent, so Parent must be set before any of them is used.
 * Action edits go through App.Global.Undo so they can be reversed.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using Caliburn.PresentationFramework;

using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Models;
using CaptureMode = Brarozo.Shell.Models.CaptureMode;

namespace Brarozo.Shell.ViewModels
{
	/// <summary>
	/// Only the [DataMember] properties are part of the data contract; Parent, selection and
	/// editing state, the screenshot image, Timestamp and the exported values are not.
	/// </summary>
	[DataContract]
	internal class ScreenViewModel : PropertyChangedBase, ITreeNode
	{
		/// <summary>
		/// Title of the node
		/// </summary>
		[DataMember]
		public string Title
		{
			get { return _title; }
			set
			{
				if (_title != value)
				{
					// A null title is stored as null; otherwise every "/" becomes "-", so "Step
					// 1/2" is stored as "Step 1-2". The comparison above uses the raw value, so
					// setting "a/b" over "a-b" assigns the same text again and notifies again.
					_title = value == null ? value : value.Replace(@"/", @"-");
					NotifyOfPropertyChange(() => Title);
				}
			}
		}

		[DataMember]
		public double Left
		{
			get { return _left; }
			set
			{
				// Values that DoubleUtils.AreClose treats as equal leave the field untouched and
				// raise no notification; the other geometry setters follow the same rule.
				if (!DoubleUtils.AreClose(_left, value))
				{
					_left = value;
					NotifyOfPropertyChange(() => Left);
				}
			}
		}

		[DataMember]
		public double Top
		{
			get { return _top; }
			set
			{
				if (!DoubleUtils.AreClose(_top, value))
				{
					_top = value;
					NotifyOfPropertyChange(() => Top);
				}
			}
		}

		[DataMember]
		public double Width
		{
			get { return _width; }
			set
			{
				if (!DoubleUtils.AreClose(_width, value))
				{
					_width = value;
					NotifyOfPropertyChange(() => Width);
				}
			}
		}

		[DataMember]
		public double Height
		{
			get { return _height; }
			set
			{
				if (!DoubleUtils.AreClose(_height, value))
				{
					_height = value;
					NotifyOfPropertyChange(() => Height);
				}
			}
		}

		[DataMember]
		public double AppLeft
		{
			get { return _appLeft; }
			set
			{
				if (!DoubleUtils.AreClose(_appLeft, value))
				{
					_appLeft = value;
					NotifyOfPropertyChange(() => AppLeft);
				}
			}
		}

		[DataMember]
		public double AppTop
		{
			get { return _appTop; }
			set
			{
				if (!DoubleUtils.AreClose(_appTop, value))
				{
					_appTop = value;
					NotifyOfPropertyChange(() => AppTop);
				}
			}
		}

		[DataMember]
		public double AppWidth
		{
			get { return _appWidth; }
			set
			{
				if (!DoubleUtils.AreClose(_appWidth, value))
				{
					_appWidth = value;
					NotifyOfPropertyChange(() => AppWidth);
				}
			}
		}

		[DataMember]
		public double AppHeight
		{
			get { return _appHeight; }
			set
			{
				if (!DoubleUtils.AreClose(_appHeight, value))
				{
					_appHeight = value;
					NotifyOfPropertyChange(() => AppHeight);
				}
			}
		}

		[DataMember]
		public double ScreenWidth
		{
			get { return _screenWidth; }
			set
			{
				if (!DoubleUtils.AreClose(_screenWidth, value))
				{
					_screenWidth = value;
					NotifyOfPropertyChange(() => ScreenWidth);
				}
			}
		}

		[DataMember]
		public double ScreenHeight
		{
			get { return _screenHeight; }
			set
			{
				if (!DoubleUtils.AreClose(_screenHeight, value))
				{
					_screenHeight = value;
					NotifyOfPropertyChange(() => ScreenHeight);
				}
			}
		}

		/// <summary>
		/// List of annotations for this screen
		/// </summary>
		[DataMember]
		public ObservableCollection<AnnotationViewModel> Annotations
		{
			get
			{
				// Lazy creation means the getter never returns null and the change handler is
				// always attached.
				if (_annotations == null)
				{
					_annotations = new ObservableCollection<AnnotationViewModel>();
					_annotations.CollectionChanged += OnAnnotationCollectionChanged;
				}
				return _annotations;
			}
			set
			{
				// Detaching from the old collection stops its later changes from reaching this
				// screen; the new value must not be null, because the handler is attached to it
				// directly.
				if (_annotations != null)
					_annotations.CollectionChanged -= OnAnnotationCollectionChanged;

				// Items already in an assigned collection raise no CollectionChanged, so their
				// Parent is not set here.
				_annotations = value;
				_annotations.CollectionChanged += OnAnnotationCollectionChanged;
				NotifyOfPropertyChange(() => Annotations);
			}
		}

		/// <summary>
		/// Gets just the actions from the screen annotations.
		/// </summary>
		public ObservableCollection<AnnotationViewModel> Actions
		{
			// Builds a new filtered copy on each read, in Annotations order. Adding to the copy
			// does not touch Annotations, and an index into it counts only actions.
			get { return new ObservableCollection<AnnotationViewModel>(Annotations.Where(a => a is ActionViewModel)); }
		}

		/// <summary>
		/// Path to screenshot file. Relative path.
		/// </summary>
		[DataMember]
		public string ScreenShotFileName
		{
			get
			{
				return _screenShotFileName;
			}
			set
			{
				if (_screenShotFileName != value)
				{
					_screenShotFileName = value;
					NotifyOfPropertyChange(() => ScreenShotFileName);
					// ScreenShotFullPath is derived from the file name, so it is announced too.
					NotifyOfPropertyChange(() => ScreenShotFullPath);
				}
			}
		}

		[DataMember]
		public bool IncludeInOutput
		{
			get { return _includeInOutput; }
			set
			{
				if (_includeInOutput != value)
				{
					_includeInOutput = value;
					NotifyOfPropertyChange(() => IncludeInOutput);
				}
			}
		}

		public DateTime? Timestamp
		{
			get { return _timestamp; }
			set { _timestamp = value; }
		}

		public string ScreenShotFullPath
		{
			get
			{
                // Joins the parent's unzip folder with the relative name; on Windows, folder "doc"
                // and name "s1.png" give "doc\s1.png".
                return Path.Combine(Parent.UnzipDocumentFolder, ScreenShotFileName);
			}
		}

		public BitmapImage ScreenShot
		{
			get { return (BitmapImage)_screenShot; }
			set
			{
				if (_screenShot != value)
				{
					_screenShot = value;
					NotifyOfPropertyChange(() => ScreenShot);
				}
			}
		}

		public DocumentViewModel Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		/// <summary>
		/// Remove and reset events carry no NewItems, so only additions get their Parent set.
		/// Parent is used without a null check, so a screen must have its document before its
		/// annotation list changes.
		/// </summary>
		void OnAnnotationCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				if (e.NewItems.Count > 0)
				{
					foreach (AnnotationViewModel a in e.NewItems)
						a.Parent = this;
				}
			}
			Parent.RenumberTreeSteps();
			NotifyOfPropertyChange(() => Annotations);
			NotifyOfPropertyChange(() => Actions);
		}

		public string ExportedScreenPath
		{
			get { return _exportedScreenPath; }
			set { _exportedScreenPath = value; }
		}

		public double ExportedScreenWidth
		{
			get { return _exportedScreenWidth; }
			set { _exportedScreenWidth = value; }
		}

		public double ExportedScreenHeight
		{
			get { return _exportedScreenHeight; }
			set { _exportedScreenHeight = value; }
		}

		public int OrderNumber
		{
			// One-based position in the parent's Screens; a screen not in that list yields 0.
			get { return Parent.Screens.IndexOf(this) + 1; }
		}

		public CaptureMode CaptureMode
		{
			get { return Parent.CaptureMode; }
		}

		public double ActualLeft
		{
			// Actual coordinates are relative to the screenshot, so the origin is always zero.
			get { return 0; }
		}

		public double ActualTop
		{
			get { return 0; }
		}

		public double ActualWidth
		{
			// In Screen capture mode the full screen size is used; in any other mode the
			// application window size is used.
			get { return (CaptureMode == CaptureMode.Screen) ? ScreenWidth : AppWidth; }
		}

		public double ActualHeight
		{
			get { return (CaptureMode == CaptureMode.Screen) ? ScreenHeight : AppHeight; }
		}

		public Infrastructure.AppSettings Settings
		{
			get { return App.Global.AppSettings;  }
		}

		public bool IsSelected
		{
			set
			{
				if (_isSelected != value)
				{
					_isSelected = value;
					NotifyOfPropertyChange(() => IsSelected);
				}
			}
			get
			{
				return _isSelected;
			}
		}

		public bool IsActive
		{
			set
			{
				if (_isActive != value)
				{
					_isActive = value;
					NotifyOfPropertyChange(() => IsActive);
				}
			}
			get
			{
				return _isActive;
			}
		}

		public bool IsEditing
		{
			get { return _isEditing; }
			set
			{
				if (_isEditing != value)
				{
					_isEditing = value;
					NotifyOfPropertyChange(() => IsEditing);
				}
			}
		}

		public bool IsExpanded
		{
			get { return _isExpanded; }

			set
			{
				_isExpanded = value;
				NotifyOfPropertyChange(() => IsExpanded);
			}
		}

        #region Event Handling and Dispatching

		/// <summary>
		/// Raised by NotifyScreenChange, AddChild and DeleteAction.
		/// </summary>
		public event EventHandler<EventArgs> ScreenChanged;
		public void NotifyScreenChange()
		{
			if (ScreenChanged != null)
			{
				ScreenChanged(this, EventArgs.Empty);
			}
		}

		#endregion

		public void OnMouseDown()
		{
			// Modifiers is compared for an exact match, so Ctrl+Shift falls through to the
			// plain-click path.
			if (Keyboard.Modifiers == ModifierKeys.Control)
			{
				Parent.ToggleCtrlScreen(this);
				if (!IsSelected && IsActive)
				{
					IsSelected = true;
				}
				return;
			}
			else if (Keyboard.Modifiers == ModifierKeys.Shift)
			{
				Parent.FilterActiveScreensCtrl(this);
				return;
			}
			
			// A plain click on an inactive screen clears the parent's active set and toggles this
			// screen into it, while a plain click on an active screen only marks it selected until
			// OnMouseUp.
			if (!IsActive)
			{
				IsSelected = true;
				if (Parent != null)
					Parent.FilterActiveScreensAll(false);
				Parent.ToggleCtrlScreen(this);
				return;
			}
			IsSelected = true;
		}

		public void OnMouseUp()
		{
			if (Keyboard.Modifiers == ModifierKeys.Control)
			{
				return;
			}
			
			if (Keyboard.Modifiers == ModifierKeys.Shift)
			{
				return;
			}
			
			// On a plain release the active set is reset to this screen, even if it was one of
			// several active screens.
			IsSelected = true;
			if (Parent != null)
				Parent.FilterActiveScreensAll(false);
			Parent.ToggleCtrlScreen(this);
		}

		public bool CanBeMovedUp
		{
			get { return Parent.ScreenMoveUpCommandCanExecute(this); }
		}

		public bool CanBeMovedDown
		{
			get { return Parent.ScreenMoveDownCommandCanExecute(this); }
		}

		public bool CanAddChild
		{
			get { return true; }
		}

		public void MoveUp()
		{
			Parent.ScreenMoveUpCommandAction(this);
		}

		public void MoveDown()
		{
			Parent.ScreenMoveDownCommandAction(this);
		}

		public void AddChild()
		{
			IsExpanded = true;

			// The new action is centred on the actual area: with ActualWidth 800 and ActualHeight
			// 600 it is placed at (400, 300). OrderNumber is taken before the add, so with two
			// actions it becomes 3.
			var a = new ActionViewModel();
			a.Parent = this;
			a.ActualLeft = ActualLeft + ActualWidth/2;
			a.ActualTop = ActualTop + ActualHeight/2;
			a.ActionDescription = string.Empty;
			a.AlertText = string.Empty;
            a.OrderNumber = Actions.Count + 1;

			// The checkpoint groups registration, insertion and renumbering into one undo step;
			// the add is registered before it happens so the undo stack can later remove it.
			App.Global.Undo.ExecuteCheckpoint(() => 
				{ 
					App.Global.Undo.RegisterAdd(Annotations, a);
					Annotations.Add(a); 
					Parent.RenumberTreeSteps();
				});

			if (ScreenChanged != null)
				ScreenChanged(this, EventArgs.Empty);

			a.IsSelected = true;
			a.IsEditing = true;
		}

		public void Edit()
		{
			IsEditing = true;
		}

		public void Delete()
		{
			Parent.DeleteScreen(this);
		}

		public void DeleteFromThumbnail()
		{
			// On an active thumbnail, deletion applies to every active screen in the parent;
			// otherwise only this screen is deleted.
			if (IsActive)
			{
				Parent.DeleteActiveScreens();
			}
			else
			{
				Parent.DeleteScreen(this);
			}
		}

		public void IncludeFromThumbnail()
		{
			if (IsActive)
			{
				// Every active screen gets the inverse of this screen's current flag, so a mixed
				// selection ends up uniform.
				Parent.IncludeActiveScreens(!IncludeInOutput);
			}
			else
			{
				// The old value is registered before the toggle so undo can restore it.
				App.Global.Undo.RegisterChange(this, () => IncludeInOutput);
				IncludeInOutput = !IncludeInOutput;
			}
		}

		public void DeleteAction(ActionViewModel action)
		{
			// Picks which action to select after removal. With [A, B, C], deleting C (index 2, the
			// last) gives 1, so B is selected; deleting A gives 0, which is B after removal.
			// Deleting the only action gives -1, then 0, but nothing remains to select. An action
			// not in the list also ends at 0.
			int prev = Actions.IndexOf(action);
			if (prev == Actions.Count - 1)
				prev--;
			if (prev < 0)
				prev = 0;
				
			// Registered before removal so undo can put the action back in the collection.
			App.Global.Undo.RegisterRemove(Annotations, action);
			Annotations.Remove(action);

			if (Actions.Count > 0)
			{
				((ActionViewModel)Actions[prev]).IsSelected = true;
			}
			
			Parent.RenumberTreeSteps();


			// Notify the parent in case we have currently active Annotations, so we can update our resizable thumb.
			NotifyScreenChange();
		}

		public bool CanMoveActionUp(ActionViewModel action)
		{
			// These checks rely on OrderNumber being the action's one-based position among
			// Actions.
			return action != null &&  action.OrderNumber > 1;
		}

		public bool CanMoveActionDown(ActionViewModel action)
		{
			return action != null && action.OrderNumber < Actions.Count;
		}

		public void MoveActionUp(ActionViewModel action)
		{
			if (CanMoveActionUp(action))
			{
				App.Global.Undo.ExecuteCheckpoint(() =>
				{
					// The neighbour above sits at index OrderNumber - 2: for an action numbered 3
					// it is Actions[1], numbered 2. The old numbers and positions are registered
					// before anything changes.
					var rhs = (ActionViewModel)Actions[action.OrderNumber - 2];

					App.Global.Undo.RegisterChange(action, 
						() => action.OrderNumber, 
						action.OrderNumber);

					App.Global.Undo.RegisterChange(rhs, 
						() => rhs.OrderNumber, 
						rhs.OrderNumber);

					App.Global.Undo.RegisterReposition(Annotations, rhs);

					// Swaps the numbers (3 becomes 2, the neighbour becomes 3). The collection
					// move then puts the action at the neighbour's index in Annotations, which
					// shifts the neighbour below it; those indexes can differ from Actions indexes
					// when other annotation types are present.
					action.OrderNumber = action.OrderNumber - 1;
					rhs.OrderNumber = action.OrderNumber + 1;
					Annotations.Move(
						Annotations.IndexOf(action),
						Annotations.IndexOf(rhs));

					Parent.RenumberTreeSteps();

					NotifyOfPropertyChange(() => Actions);					
				});
			}
		}

		public void MoveActionDown(ActionViewModel action)
		{
			if (CanMoveActionDown(action))
			{
				App.Global.Undo.ExecuteCheckpoint(() =>
				{
					// The neighbour below sits at index OrderNumber: for an action numbered 2 it
					// is Actions[2], numbered 3. Moving the action to that index places it after
					// the neighbour.
					var lhs = (ActionViewModel)Actions[action.OrderNumber];

					App.Global.Undo.RegisterChange(action, 
						() => action.OrderNumber, 
						action.OrderNumber);

					App.Global.Undo.RegisterChange(lhs, 
						() => lhs.OrderNumber, 
						lhs.OrderNumber);

					App.Global.Undo.RegisterReposition(Annotations, lhs);

					action.OrderNumber = action.OrderNumber + 1;
					lhs.OrderNumber = action.OrderNumber - 1;
					Annotations.Move(
						Annotations.IndexOf(action),
						Annotations.IndexOf(lhs));

					Parent.RenumberTreeSteps();

					NotifyOfPropertyChange(() => Actions);    
				});
				
			}
		}

		/// <summary>
		/// OrderNumber is computed from the parent's list and raises no change by itself, so
		/// callers must trigger this after screens are reordered.
		/// </summary>
		public void NotifyOrderNumberChange()
		{
			NotifyOfPropertyChange(() => OrderNumber);
		}

		
		private string _title;
		private double _left;
		private double _top;
		private double _width;
		private double _height;
		private double _appLeft;
		private double _appTop;
		private double _appWidth;
		private double _appHeight;
		private double _screenWidth;
		private double _screenHeight;
		private ObservableCollection<AnnotationViewModel> _annotations;
		private string _screenShotFileName;
		private bool _includeInOutput;
		private DateTime? _timestamp;
		private object _screenShot; // object, not BitmapImage, so the class loads where WPF is absent
		private DocumentViewModel _parent;
		private string _exportedScreenPath;
		private double _exportedScreenWidth;
		private double _exportedScreenHeight;
		private bool _isSelected;
		private bool _isActive;
		private bool _isEditing;
		/// <summary>
		/// New screens start expanded in the tree.
		/// </summary>
		private bool _isExpanded = true;
	}
}
