/*
 * Copies property values between objects with Fasterflect's MapProperties and CreateInstance, and
 * converts objects to and from XML with DataContractSerializer. The mapping methods differ only in
 * direction and in whether they create the target. FromModel and FromViewModel fill an existing
 * instance and return it for chaining. ToViewModel, ToModel and Clone construct a new instance.
 * Copy fills the receiver from source. Output from ToXml can be read back by ToObject<T> when both
 * use the same type and the same known types.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Fasterflect;

namespace solreVan.Core.Utilities
{
  public static class MappingUtils
  {
    public static T FromModel<T>(this T viewModel, object model)
      where T : INotifyPropertyChanged
    {
      model.MapProperties(viewModel);
      return viewModel;
    }

    public static T FromViewModel<T>(this T model, object viewModel)
    {
      viewModel.MapProperties(model);
      return model;
    }

    public static T ToViewModel<T>(this object model) 
      where T : INotifyPropertyChanged
    {
      // CreateInstance is called with no constructor arguments, so T must be constructible without
      // parameters.
      var viewModel = (T)typeof(T).CreateInstance();
      model.MapProperties(viewModel);
      return viewModel;
    }

    public static T ToModel<T>(this INotifyPropertyChanged viewModel)
    {
      var model = (T)typeof(T).CreateInstance();
      viewModel.MapProperties(model);
      return model;
    }

    public static object Clone(this object sourceObject)
    {
      var clonedObject = sourceObject.GetType().CreateInstance();
      sourceObject.MapProperties(clonedObject);
      return clonedObject;
    }

    public static void Copy(this object target, object source)
    {
      source.MapProperties(target);
    }

    /// <summary>
    /// Only a SerializationException is turned into false, with output set to default. Exceptions
    /// of any other type still propagate to the caller.
    /// </summary>
    public static bool TryToObject<T>(this string xml, out T output, Type[] knownTypes = null)
    {
      try
      {
        output = xml.ToObject<T>(knownTypes);
      }
      catch (SerializationException)
      {
        output = default(T);
        return false;
      }
      return true;
    }

    public static T ToObject<T>(this string xml, Type[] knownTypes = null)
    {
      // Null, empty or whitespace-only input yields default(T) instead of an exception.
      if (string.IsNullOrWhiteSpace(xml))
        return default(T);

      using (var stringReader = new StringReader(xml))
      using (var xmlReader = new XmlTextReader(stringReader) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
      {
        var serializer = new DataContractSerializer(typeof(T), knownTypes ?? Type.EmptyTypes);
        return (T)serializer.ReadObject(xmlReader, true);
      }
    }

    public static string ToXml(this object obj, Type[] knownTypes = null)
    {
      if (obj == null)
        throw new ArgumentNullException("obj");

      var serializer = new DataContractSerializer(obj.GetType(), knownTypes ?? Type.EmptyTypes);
      using (var stringWriter = new StringWriter())
      using (var xmlWriter = new XmlTextWriter(stringWriter))
      {
        serializer.WriteObject(xmlWriter, obj);
        return stringWriter.ToString();
      }
    }
  }
}
