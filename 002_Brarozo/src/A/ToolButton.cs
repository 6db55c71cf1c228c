/*
 * Extends Button so a template can switch images by state. When Path is set, it derives pressed,
 * disabled, mouse-over and focused image paths by inserting a suffix into Path. Each derived path
 * is used only if a resource with that name can be loaded, otherwise it falls back to Path itself.
 * When the template is applied, IsImageFullyShown records whether the button's size fits within
 * ImageWidth by ImageHeight.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace A
{
  internal class ToolButton : Button
  {
    /// <summary>
    /// AffectsRender plus the callback means a new Path both recomputes the four state paths and
    /// invalidates rendering.
    /// </summary>
    public static readonly DependencyProperty PathProperty = DependencyProperty.Register(DM.A(9911), typeof (string), typeof (ToolButton), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ToolButton.PathPropertyChanged)));
    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(DM.A(10819), typeof (bool), typeof (ToolButton), new UIPropertyMetadata(false));
    public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register(DM.A(27878), typeof (int), typeof (ToolButton), new UIPropertyMetadata(0));
    public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register(DM.A(27899), typeof (int), typeof (ToolButton), new UIPropertyMetadata(0));
    /// <summary>
    /// CheckTransparent is stored for the template; nothing in this class reads it.
    /// </summary>
    public static readonly DependencyProperty CheckTransparentProperty = DependencyProperty.Register(DM.A(27922), typeof (bool), typeof (ToolButton), new UIPropertyMetadata(false));
    public static readonly DependencyProperty IsImageFullyShownProperty = DependencyProperty.Register(DM.A(27955), typeof (bool), typeof (ToolButton), new UIPropertyMetadata(false));
    /// <summary>
    /// Backing fields for the state paths. They are ordinary CLR members, not dependency
    /// properties, so changing them raises no property-change notification.
    /// </summary>
    private string mouseOverPath;
    private string pressedPath;
    private string disabledPath;
    private string focusedPath;

    static ToolButton()
    {
      Control.DefaultStyleKeyProperty.OverrideMetadata(typeof (ToolButton), new FrameworkPropertyMetadata(typeof (ToolButton)));
    }

    public string Path
    {
      get
      {
        return (string) this.GetValue(ToolButton.PathProperty);
      }
      set
      {
        this.SetValue(ToolButton.PathProperty, value);
      }
    }

    private static void PathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      string path = (string) e.NewValue;
      // A blank or null Path keeps the previously derived state paths.
      if (string.IsNullOrWhiteSpace(path))
        return;
      ToolButton toolButton = (ToolButton) d;
      // Each state resolves on its own, so some states can get their own image while others fall
      // back to Path.
      toolButton.PressedPath = ToolButton.GetStateImagePath(path, DM.A(27775));
      toolButton.DisabledPath = ToolButton.GetStateImagePath(path, DM.A(27788));
      toolButton.MouseOverPath = ToolButton.GetStateImagePath(path, DM.A(27807));
      toolButton.FocusedPath = ToolButton.GetStateImagePath(path, DM.A(27820));
    }

    /// <summary>
    /// Same probe as DropDownButton's helper: it inserts suffix before every occurrence of the
    /// marker text. It returns that result if the resource lookup succeeds and the original path if
    /// anything throws.
    /// </summary>
    private static string GetStateImagePath(string path, string suffix)
    {
      string str = path.Replace(DM.A(22867), suffix + DM.A(22867));
      try
      {
        Application.GetResourceStream(new Uri(DM.A(27833) + str));
        return str;
      }
      catch (Exception ex)
      {
        return path;
      }
    }

    public string MouseOverPath
    {
      get
      {
        return this.mouseOverPath;
      }
      set
      {
        this.mouseOverPath = value;
      }
    }

    public string PressedPath
    {
      get
      {
        return this.pressedPath;
      }
      set
      {
        this.pressedPath = value;
      }
    }

    public string DisabledPath
    {
      get
      {
        return this.disabledPath;
      }
      set
      {
        this.disabledPath = value;
      }
    }

    public string FocusedPath
    {
      get
      {
        return this.focusedPath;
      }
      set
      {
        this.focusedPath = value;
      }
    }

    public bool IsSelected
    {
      get
      {
        return (bool) this.GetValue(ToolButton.IsSelectedProperty);
      }
      set
      {
        this.SetValue(ToolButton.IsSelectedProperty, value);
      }
    }

    public int ImageWidth
    {
      get
      {
        return (int) this.GetValue(ToolButton.ImageWidthProperty);
      }
      set
      {
        this.SetValue(ToolButton.ImageWidthProperty, value);
      }
    }

    public int ImageHeight
    {
      get
      {
        return (int) this.GetValue(ToolButton.ImageHeightProperty);
      }
      set
      {
        this.SetValue(ToolButton.ImageHeightProperty, value);
      }
    }

    public bool CheckTransparent
    {
      get
      {
        return (bool) this.GetValue(ToolButton.CheckTransparentProperty);
      }
      set
      {
        this.SetValue(ToolButton.CheckTransparentProperty, value);
      }
    }

    public bool IsImageFullyShown
    {
      get
      {
        return (bool) this.GetValue(ToolButton.IsImageFullyShownProperty);
      }
      set
      {
        this.SetValue(ToolButton.IsImageFullyShownProperty, value);
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // Worked values: Width 24, Height 24, ImageWidth 32, ImageHeight 32 gives true; Width 40
      // gives false. An unset Width or Height is NaN, so any comparison with it fails and the
      // result is false. This is computed only when the template is applied, so later size changes
      // do not update it.
      this.IsImageFullyShown = this.Width <= (double) this.ImageWidth && this.Height <= (double) this.ImageHeight;
    }
  }
}
