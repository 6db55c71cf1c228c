/*
 * Extension helpers for WPF views: binding routed commands to delegates, walking the visual tree
 * up or down to find elements by type or name, keeping a window's position within the virtual
 * screen with a small allowance past its edges, finding the monitor under a visual, and turning
 * off dialogs on a WebBrowser. The tree walkers use only VisualTreeHelper. The position setters
 * share the two private clamping methods, so changing MarginOfError moves every limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Brarozo.Shell.Infrastructure.Utilities
{
    /// <summary>
    /// WPF扩展方法
    /// </summary>
    public static class WpfUtils
    {
        /// <summary>
        /// Units a window may extend past the virtual screen edge before its position is clamped.
        /// </summary>
        private const int MarginOfError = 10;

        /// <summary>
        /// 绑定命令
        /// </summary>
        /// <param name="window">界面</param>
        /// <param name="command">命令</param>
        /// <param name="action">命令执行的方法</param>
        public static void Command(this UIElement window, ICommand command, Action action)
        {
            // Passing no canExecute leaves the binding without a CanExecute handler.
            Command(window, command, action, null);
        }

        /// <summary>
        /// 绑定命令
        /// </summary>
        /// <param name="window">界面</param>
        /// <param name="command">命令</param>
        /// <param name="action">命令执行的方法</param>
        /// <param name="canExecute">是否执行命令的方法</param>
        public static void Command(this UIElement window, ICommand command, Action action, Func<bool> canExecute)
        {
            var binding = new CommandBinding(command);
            if (canExecute != null)
            {
                // Marking the events handled stops them from routing further once this binding has
                // answered.
                binding.CanExecute += delegate(object sender, CanExecuteRoutedEventArgs args)
                                          {
                                              args.CanExecute = canExecute();
                                              args.Handled = true;
                                          };
            }
            binding.Executed += delegate(object sender, ExecutedRoutedEventArgs args)
            {
                action();
                args.Handled = true;
            };

            window.CommandBindings.Add(binding);
        }

        public static T GetVisualAncestor<T>(this DependencyObject d)
            where T : class
        {
            // The search starts at the parent, so d itself is never returned; the nearest ancestor
            // assignable to T wins, and null comes back once the root is passed.
            var parent = VisualTreeHelper.GetParent(d);
            while (parent != null)
            {
                var ancestor = parent as T;
                if (ancestor != null)
                {
                    return ancestor;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            return default(T);
        }

        public static DependencyObject GetVisualAncestor(this DependencyObject d, Type type)
        {
            var parent = VisualTreeHelper.GetParent(d);
            while (parent != null)
            {
                Type parentType = parent.GetType();
                // Unlike the generic version, the type must match exactly; a subclass of type is
                // passed over.
                if (parentType == type)
                {
                    return parent;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }

        public static T GetVisualDescendent<T>(this DependencyObject d)
            where T : DependencyObject
        {
            // Takes the first match of the lazy pre-order walk, so the rest of the tree is never
            // visited.
            return GetVisualDescendents<T>(d).FirstOrDefault();
        }

        /// <summary>
        /// Depth-first search for a T, optionally with the given Name; a null parent or no match
        /// gives null.
        /// </summary>
        public static T GetVisualDescendent<T>(this DependencyObject parent, string name = null)
            where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            T returnValue = null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var correctlyTyped = child as T;
                if (correctlyTyped == null)
                {
                    // Children that are not T are searched recursively, and the loop ends at the
                    // first hit in their subtree.
                    returnValue = child.GetVisualDescendent<T>(name);

                    if (returnValue != null)
                    {
                        break;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        var childrenWithName = child as FrameworkElement;
                        if (childrenWithName == null)
                        {
                            // A T child that is not a FrameworkElement or has another name is
                            // skipped along with its subtree.
                            continue;
                        }

                        if (childrenWithName.Name != name)
                        {
                            continue;
                        }

                        returnValue = (T)child;
                        break;
                    }

                    returnValue = (T)child;
                    break;
                }
            }

            return returnValue;
        }

        private static IEnumerable<T> GetVisualDescendents<T>(this DependencyObject d)
            where T : DependencyObject
        {
            // Pre-order: a matching child is yielded before anything beneath it, and the walk
            // continues into matches too.
            int count = VisualTreeHelper.GetChildrenCount(d);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(d, i);
                if (child is T)
                {
                    yield return (T)child;
                }

                foreach (var item in child.GetVisualDescendents<T>())
                {
                    yield return item;
                }
            }
        }

        public static void SetTop(this Window window, double top)
        {
            window.Top = RangeTopVertical(window, top);
        }

        public static void SetLeft(this Window window, double left)
        {
            window.Left = RangeLeftHorizontal(window, left);
        }

        private static double RangeTopVertical(Window window, double top)
        {
            // Example with a virtual screen starting at 0, 1080 high, and a 400-high window: top
            // -30 becomes -10; top 800 puts the bottom at 1190, past 1080 plus 10, so it becomes
            // 690, leaving exactly 10 units below the screen.
            if (DoubleUtils.LessThan(top + MarginOfError, SystemParameters.VirtualScreenTop))
            {
                top = SystemParameters.VirtualScreenTop - MarginOfError;
            }
            else if (DoubleUtils.GreaterThan(top + window.Height - MarginOfError, SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight))
            {
                top = SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - window.Height + MarginOfError;
            }

            return top;
        }

        private static double RangeLeftHorizontal(Window window, double left)
        {
            // Same rule horizontally, using Width and the virtual screen's left and width.
            if (DoubleUtils.LessThan(left + MarginOfError, SystemParameters.VirtualScreenLeft))
            {
                left = SystemParameters.VirtualScreenLeft - MarginOfError;
            }
            else if (DoubleUtils.GreaterThan(left + window.Width - MarginOfError, SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth))
            {
                left = SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - window.Width + MarginOfError;
            }

            return left;
        }

        public static void SetTopAndHeight(this Window window, double top)
        {
            // Top takes the requested value unchanged, while Height shrinks by the distance the
            // clamp would have moved it; for top -30 above, 400 becomes 380.
            double rangedTop = RangeTopVertical(window, top);
            window.Top = top;
            window.Height = window.Height - Math.Abs(rangedTop - top);
        }

        /// <summary>
        /// 获取元素所在的屏幕
        /// </summary>
        public static System.Windows.Forms.Screen GetScreenContain(this Visual visual)
        {
            // The point is shifted 10 units inward from the top-left corner before
            // Screen.FromPoint picks the monitor for it.
            Point point = GetVisualPoint(visual);
            return System.Windows.Forms.Screen.FromPoint(
                new System.Drawing.Point(
                    Convert.ToInt32(point.X + 10),
                    Convert.ToInt32(point.Y + 10)));
        }

        private static Point GetVisualPoint(Visual target)
        {
            // PointToScreen needs the visual to be shown in a presentation source; its result is
            // in device pixels and is converted to device-independent units through the source's
            // transform.
            Point xform = target.PointToScreen(new Point(0, 0));

            PresentationSource source = PresentationSource.FromVisual(target);
            return source.CompositionTarget.TransformFromDevice.Transform(xform);
        }

        public static void SetSilent(this WebBrowser browser, bool silent)
        {
            // Reaches the WebBrowser's non-public ActiveX object by reflection; if the field is
            // absent or not yet set, nothing happens.
            FieldInfo fi = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fi == null)
            {
                return;
            }

            object o = fi.GetValue(browser);
            if (o == null)
            {
                return;
            }
            // Sets the COM Silent property through late binding, which suppresses the browser's
            // dialog boxes such as script errors.
            o.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, o, new object[] { silent });
        }
    }
}
