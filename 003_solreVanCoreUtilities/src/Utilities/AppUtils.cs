using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.Win32;

namespace solreVan.Core.Utilities
{
  public static class AppUtils
  {
    /// <summary>
    /// The extension of the program's own document files.
    /// </summary>
    public const string DocumentExtension = ".brz";

    public static void Each<T>(this IEnumerable<T> items, Action<T> action)
    {
      foreach (var item in items)
        action(item);
    }

    /// <summary>
    /// Exchanges the positions of two items of the list.
    /// </summary>
    public static void Swap<T>(this IList<T> items, T first, T second)
    {
      var firstIndex = items.IndexOf(first);
      var secondIndex = items.IndexOf(second);
      items[firstIndex] = second;
      items[secondIndex] = first;
    }

    /// <summary>
    /// Characters not allowed in a file name become underscores.
    /// </summary>
    public static string SanitizeFileName(this string fileName)
    {
      return Path.GetInvalidFileNameChars().Aggregate(fileName, (name, c) => name.Replace(c, '_'));
    }

    /// <summary>
    /// Parses a member name, ignoring case; null or empty text gives the default member.
    /// </summary>
    public static T ToEnum<T>(this string value) where T : struct
    {
      return string.IsNullOrEmpty(value) ? default(T) : (T)Enum.Parse(typeof(T), value, true);
    }

    /// <summary>
    /// A new empty folder under AppContext.TempFolder.
    /// </summary>
    public static string CreateTempFolder()
    {
      var folder = Path.Combine(AppContext.TempFolder, Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      return folder;
    }

    /// <summary>
    /// A new file path (not created) in AppContext.TempFolder ending with the given extension.
    /// </summary>
    public static string GenerateTempFilePath(string extension)
    {
      Directory.CreateDirectory(AppContext.TempFolder);
      return Path.Combine(AppContext.TempFolder, Guid.NewGuid().ToString("N") + extension);
    }

    /// <summary>
    /// Reads a value under the current user's key; null when the key or value is missing.
    /// </summary>
    public static string GetRegistryValue(string keyPath, string name)
    {
      using (var key = Registry.CurrentUser.OpenSubKey(keyPath))
      {
        return key == null ? null : key.GetValue(name) as string;
      }
    }

    public static void SetRegistryValue(string keyPath, string name, string value)
    {
      using (var key = Registry.CurrentUser.CreateSubKey(keyPath))
      {
        key.SetValue(name, value);
      }
    }

    /// <summary>
    /// True when the change event is about the property the expression names.
    /// </summary>
    public static bool Is<T, TProperty>(PropertyChangedEventArgs e, Expression<Func<T, TProperty>> property)
    {
      return e.PropertyName == Name(property);
    }

    /// <summary>
    /// The name of the property an expression such as () => x.Title or x => x.Title reads.
    /// </summary>
    public static string Name(LambdaExpression property)
    {
      return ((MemberExpression)property.Body).Member.Name;
    }

    public static bool IsSupportedFileExtension(string path)
    {
      return string.Equals(Path.GetExtension(path), DocumentExtension, StringComparison.OrdinalIgnoreCase);
    }
  }
}
