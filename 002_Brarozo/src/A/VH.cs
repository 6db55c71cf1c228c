using System;
using System.Windows;
using System.Windows.Controls;
namespace A
{
  /// <summary>
  /// Toolbar image button. Setting Path derives the pressed, disabled, hover and focused image
  /// paths from it, falling back to Path for each state with no image of its own.
  /// </summary>
  internal class VH : Button
  {
    public static readonly DependencyProperty PathProperty = DependencyProperty.Register(DM.A(9911), typeof (string), typeof (VH), (PropertyMetadata) new FrameworkPropertyMetadata((object) "", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(VH.PathPropertyChanged)));
    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(DM.A(10819), typeof (bool), typeof (VH), (PropertyMetadata) new UIPropertyMetadata((object) false));
    public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register(DM.A(27878), typeof (int), typeof (VH), (PropertyMetadata) new UIPropertyMetadata((object) 0));
    public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register(DM.A(27899), typeof (int), typeof (VH), (PropertyMetadata) new UIPropertyMetadata((object) 0));
    public static readonly DependencyProperty CheckTransparentProperty = DependencyProperty.Register(DM.A(27922), typeof (bool), typeof (VH), (PropertyMetadata) new UIPropertyMetadata((object) false));
    public static readonly DependencyProperty IsImageFullyShownProperty = DependencyProperty.Register(DM.A(27955), typeof (bool), typeof (VH), (PropertyMetadata) new UIPropertyMetadata((object) false));
    private string mouseOverPath;
    private string pressedPath;
    private string disabledPath;
    private string focusedPath;

    static VH()
    {
      Control.DefaultStyleKeyProperty.OverrideMetadata(typeof (VH), (PropertyMetadata) new FrameworkPropertyMetadata((object) typeof (VH)));
    }

    public string Path
    {
      get
      {
        return (string) this.GetValue(VH.PathProperty);
      }
      set
      {
        this.SetValue(VH.PathProperty, (object) value);
      }
    }

    /// <summary>
    /// Null or whitespace leaves the four state paths as they were. Each state is probed on its
    /// own, so some may carry a suffix while others fall back.
    /// </summary>
    private static void PathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      string path = (string) e.NewValue;
      if (string.IsNullOrWhiteSpace(path))
        return;
      VH vh = (VH) d;
      vh.PressedPath = VH.GetStateImagePath(path, DM.A(27775));
      vh.DisabledPath = VH.GetStateImagePath(path, DM.A(27788));
      vh.MouseOverPath = VH.GetStateImagePath(path, DM.A(27807));
      vh.FocusedPath = VH.GetStateImagePath(path, DM.A(27820));
    }

    /// <summary>
    /// Inserts the suffix before every occurrence of the marker: with marker M and suffix S, aM
    /// becomes aSM. The variant is kept only if it loads as an application resource. Any exception
    /// from the lookup returns the unchanged path, so a missing state image shows the base image.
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
        return (bool) this.GetValue(VH.IsSelectedProperty);
      }
      set
      {
        this.SetValue(VH.IsSelectedProperty, (object) value);
      }
    }

    public int ImageWidth
    {
      get
      {
        return (int) this.GetValue(VH.ImageWidthProperty);
      }
      set
      {
        this.SetValue(VH.ImageWidthProperty, (object) value);
      }
    }

    public int ImageHeight
    {
      get
      {
        return (int) this.GetValue(VH.ImageHeightProperty);
      }
      set
      {
        this.SetValue(VH.ImageHeightProperty, (object) value);
      }
    }

    public bool CheckTransparent
    {
      get
      {
        return (bool) this.GetValue(VH.CheckTransparentProperty);
      }
      set
      {
        this.SetValue(VH.CheckTransparentProperty, (object) value);
      }
    }

    public bool IsImageFullyShown
    {
      get
      {
        return (bool) this.GetValue(VH.IsImageFullyShownProperty);
      }
      set
      {
        this.SetValue(VH.IsImageFullyShownProperty, (object) value);
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // True only when both set sizes fit the image size, e.g. Width 24 ≤ ImageWidth 32 and Height
      // 24 ≤ ImageHeight 32. An unset Width or Height is NaN, which compares false. This runs only
      // when the template is applied, so later size changes don't update it.
      this.IsImageFullyShown = this.Width <= (double) this.ImageWidth && this.Height <= (double) this.ImageHeight;
    }
  }
}
