/*
 * Makes a ComboBox behave like a split button. Pressing and releasing the mouse on a named Border
 * in the template runs Command with a null parameter. Picking an item from the drop-down list runs
 * the same Command with that item, and the selection is then cleared. Setting Icon also fills
 * DisabledIcon with a state-specific image path when a matching resource can be found.
 * OnApplyTemplate must run before any mouse input, because the button handlers are attached to the
 * Border it looks up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace A
{
  internal class DropDownButton : ComboBox
  {
    /// <summary>
    /// Text, Command, DisabledIcon and IsPressed are plain storage for the template to bind to;
    /// only Icon has a change callback.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(DM.A(28125), typeof (string), typeof (DropDownButton), new UIPropertyMetadata(""));
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(DM.A(9163), typeof (ICommand), typeof (DropDownButton), new UIPropertyMetadata((PropertyChangedCallback) null));
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(DM.A(28134), typeof (string), typeof (DropDownButton), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(DropDownButton.IconPropertyChanged)));
    public static readonly DependencyProperty DisabledIconProperty = DependencyProperty.Register(DM.A(28143), typeof (string), typeof (DropDownButton), new UIPropertyMetadata(""));
    public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register(DM.A(28168), typeof (bool), typeof (DropDownButton), new UIPropertyMetadata(false));
    /// <summary>
    /// The button part of the template, found in OnApplyTemplate; the mouse handlers capture and
    /// release the mouse on it.
    /// </summary>
    private Border buttonBorder;

    static DropDownButton()
    {
      Control.DefaultStyleKeyProperty.OverrideMetadata(typeof (DropDownButton), new FrameworkPropertyMetadata(typeof (DropDownButton)));
    }

    public string Text
    {
      get
      {
        return (string) this.GetValue(DropDownButton.TextProperty);
      }
      set
      {
        this.SetValue(DropDownButton.TextProperty, value);
      }
    }

    public ICommand Command
    {
      get
      {
        return (ICommand) this.GetValue(DropDownButton.CommandProperty);
      }
      set
      {
        this.SetValue(DropDownButton.CommandProperty, value);
      }
    }

    public string Icon
    {
      get
      {
        return (string) this.GetValue(DropDownButton.IconProperty);
      }
      set
      {
        this.SetValue(DropDownButton.IconProperty, value);
      }
    }

    private static void IconPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      string icon = (string) e.NewValue;
      // A null, empty or whitespace Icon leaves DisabledIcon as it was instead of clearing it.
      if (string.IsNullOrWhiteSpace(icon))
        return;
      DropDownButton dropDownButton = (DropDownButton) d;
      dropDownButton.DisabledIcon = DropDownButton.GetStateImagePath(icon, DM.A(27788));
    }

    /// <summary>
    /// Inserts suffix before every occurrence of the marker text and probes the application
    /// resources for the result. If the Uri or the lookup throws, the unchanged path is returned,
    /// so a missing state image falls back to the base image. If the marker does not occur, only
    /// the original path is probed.
    /// </summary>
    private static string GetStateImagePath(string path, string suffix)
    {
      string str = path.Replace(DM.A(22867), suffix + DM.A(22867));
      try
      {
        // The returned stream is not used; the call serves only as an existence probe.
        Application.GetResourceStream(new Uri(DM.A(27833) + str));
        return str;
      }
      catch (Exception ex)
      {
        return path;
      }
    }

    public string DisabledIcon
    {
      get
      {
        return (string) this.GetValue(DropDownButton.DisabledIconProperty);
      }
      set
      {
        this.SetValue(DropDownButton.DisabledIconProperty, value);
      }
    }

    public bool IsPressed
    {
      get
      {
        return (bool) this.GetValue(DropDownButton.IsPressedProperty);
      }
      set
      {
        this.SetValue(DropDownButton.IsPressedProperty, value);
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // The template must contain a Border with this name. Otherwise the cast or the event
      // subscriptions below fail when the template is applied.
      this.buttonBorder = (Border) this.Template.FindName(DM.A(28090), (FrameworkElement) this);
      this.buttonBorder.MouseLeftButtonDown += new MouseButtonEventHandler(this.OnBorderMouseLeftButtonDown);
      this.buttonBorder.MouseLeftButtonUp += new MouseButtonEventHandler(this.OnBorderMouseLeftButtonUp);
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
      base.OnSelectionChanged(e);
      // CanExecute is asked with null, not with the item that Execute will receive.
      if (this.SelectedItem != null && this.Command != null && this.Command.CanExecute(null))
        this.Command.Execute(this.SelectedItem);
      // Clearing the selection fires OnSelectionChanged again with a null SelectedItem, which the
      // guard above skips. This lets the user pick the same item twice in a row.
      this.SelectedItem = null;
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      if (e.Key == Key.Down)
      {
        this.IsDropDownOpen = true;
        // Handled is set before the base handler runs, so the base ComboBox sees Down as already
        // handled.
        e.Handled = true;
      }
      base.OnKeyDown(e);
    }

    private void OnBorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      this.IsPressed = true;
      // Capturing the mouse makes the Border receive the matching MouseLeftButtonUp even when the
      // button is released outside it.
      if (this.buttonBorder.IsMouseCaptured)
        return;
      this.buttonBorder.CaptureMouse();
    }

    private void OnBorderMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      if (this.buttonBorder.IsMouseCaptured)
        this.buttonBorder.ReleaseMouseCapture();
      this.IsPressed = false;
      // The command runs only if the pointer is still over the Border at release. Dragging off
      // before releasing cancels the click, although IsPressed is still reset.
      if (!this.buttonBorder.IsMouseOver || this.Command == null || !this.Command.CanExecute(null))
        return;
      this.Command.Execute(null);
    }
  }
}
