/*
 * Holds one file part for an upload: the form field name, the raw bytes and a file path. The
 * shorter constructors chain to the three-argument one and leave omitted values null.
 */
namespace solreVan.Core.Utilities
{
  public class FileParameter
  {
    public string ParameterName { get; set; }
    public byte[] Content { get; set; }
    public string FilePath { get; set; }

    public FileParameter() : this(null, null, null)
    {
    }

    public FileParameter(string paramName, byte[] content) : this(paramName, content, null)
    {
    }

    public FileParameter(string paramName, byte[] content, string filePath)
    {
      Content = content;
      FilePath = filePath;
      ParameterName = paramName;
    }
  }
}
