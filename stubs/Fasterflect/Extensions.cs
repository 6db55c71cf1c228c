// Stand-in for the Fasterflect library: the reflection helpers the project calls, done with
// plain System.Reflection.
using System;
using System.Linq;
using System.Reflection;

namespace Fasterflect
{
  /// <summary>
  /// Every helper reflects on the object's runtime type, over public and non-public instance
  /// members. Property lookups walk from that type up through its base types, so the most derived
  /// declaration wins. The untyped CallMethod takes the first same-named method whose parameters
  /// accept the arguments, where a null argument matches any reference type.
  /// </summary>
  public static class PropertyExtensions
  {
    private const BindingFlags InstanceMembers =
      BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

    /// <summary>
    /// Copies each readable property of the source onto the target's writable property of the
    /// same name, skipping a property whose type can't take the value.
    /// </summary>
    public static void MapProperties(this object source, object target)
    {
      if (source == null || target == null)
        return;
      foreach (var from in source.GetType().GetProperties(InstanceMembers))
      {
        if (!from.CanRead || from.GetIndexParameters().Length > 0)
          continue;
        var to = FindProperty(target.GetType(), from.Name);
        if (to == null || !to.CanWrite || to.GetIndexParameters().Length > 0)
          continue;
        var value = from.GetValue(source, null);
        if (value == null ? to.PropertyType.IsValueType && Nullable.GetUnderlyingType(to.PropertyType) == null
                          : !to.PropertyType.IsInstanceOfType(value))
          continue;
        to.SetValue(target, value, null);
      }
    }

    public static object CreateInstance(this Type type, params object[] parameters)
    {
      return Activator.CreateInstance(type, InstanceMembers | BindingFlags.CreateInstance, null, parameters, null);
    }

    public static object GetPropertyValue(this object obj, string name)
    {
      return Require(obj, name).GetValue(obj, null);
    }

    public static void SetPropertyValue(this object obj, string name, object value)
    {
      Require(obj, name).SetValue(obj, value, null);
    }

    public static object CallMethod(this object obj, string name, params object[] parameters)
    {
      var types = parameters.Select(p => p == null ? typeof(object) : p.GetType()).ToArray();
      var method = obj.GetType().GetMethods(InstanceMembers)
        .Where(m => m.Name == name && m.GetParameters().Length == parameters.Length)
        .FirstOrDefault(m => m.GetParameters().Select((p, i) => parameters[i] == null
          ? !p.ParameterType.IsValueType : p.ParameterType.IsAssignableFrom(types[i])).All(ok => ok));
      if (method == null)
        throw new MissingMethodException(obj.GetType().FullName, name);
      return method.Invoke(obj, parameters);
    }

    public static object CallMethod(this object obj, string name, Type[] parameterTypes, params object[] parameters)
    {
      var method = obj.GetType().GetMethod(name, InstanceMembers, null, parameterTypes, null);
      if (method == null)
        throw new MissingMethodException(obj.GetType().FullName, name);
      return method.Invoke(obj, parameters);
    }

    private static PropertyInfo FindProperty(Type type, string name)
    {
      for (var t = type; t != null; t = t.BaseType)
      {
        var property = t.GetProperty(name, InstanceMembers | BindingFlags.DeclaredOnly);
        if (property != null)
          return property;
      }
      return null;
    }

    private static PropertyInfo Require(object obj, string name)
    {
      var property = FindProperty(obj.GetType(), name);
      if (property == null)
        throw new MissingMemberException(obj.GetType().FullName, name);
      return property;
    }
  }
}
