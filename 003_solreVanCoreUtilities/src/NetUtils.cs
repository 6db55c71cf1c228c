using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Linq;

namespace solreVan.Core.Utilities
{
  /// <summary>
  /// Provides utilities for working with <see cref="System.Net"/> constructs.
  /// </summary>
  public static class NetUtils
  {
    /// <summary>
    /// Creates and configures an instance of <see cref="WebClient"/>.
    /// </summary>
    /// <returns>A new instance of <see cref="WebClient"/> using default configuration values.</returns>
    public static WebClient CreateWebClient()
    {
      return new WebClient();
    }

    /// <summary>
    /// Creates and configures an instance of <see cref="HttpWebRequest"/>.
    /// </summary>
    /// <param name="requestUri">The <see cref="Uri"/> to use to build a <see cref="WebRequest"/> instance.</param>
    /// <param name="method">
    /// An optional HTTP method to set on the <see cref="HttpWebRequest"/>.
    /// If not specified, the default of <code>GET</code> will be used.
    /// </param>
    /// <param name="contentType">
    /// An optional content type to set on the <see cref="HttpWebRequest"/>.
    /// This is also applicable for response based requests.
    /// </param>
    /// <param name="accept">
    /// An optional accept header to set on the <see cref="HttpWebRequest"/>.
    /// This is useful in scenarios where the returned response must be handled in a specific manner.
    /// </param>
    /// <param name="timeoutInMillis">
    /// The length of time in milliseconds to wait on the request to complete before timing out.
    /// If not specified, the default of 100000 milliseconds will be used.
    /// </param>
    /// <param name="keepAlive">
    /// Set to true or false depending on whether or not the <see cref="HttpWebRequest"/> should be kept alive.
    /// If not specified, the default of <strong>true</strong> will be used.
    /// </param>
    /// <param name="credential">
    /// The <see cref="NetworkCredential"/> to use on the request. If null is passed in, no credentials
    /// are set on the request.
    /// </param>
    /// <param name="headers">The optional collection of additional headers to add to the request.</param>
    /// <returns>A configured instance of <see cref="HttpWebRequest"/>.</returns>
    public static HttpWebRequest CreateHttpWebRequest(Uri requestUri, string method = null, string contentType = null, string accept = null,
      int timeoutInMillis = 0, bool keepAlive = true, NetworkCredential credential = null, Dictionary<string, string> headers = null)
    {
      // WebRequest.Create returns an HttpWebRequest only for http and https URIs. Other schemes
      // fail this cast.
      var req = (HttpWebRequest)WebRequest.Create(requestUri);
      // Zero or a negative value leaves the framework's default timeout in place.
      if (timeoutInMillis > 0)
        req.Timeout = timeoutInMillis;
      if (!string.IsNullOrEmpty(method))
        req.Method = method;
      if (!string.IsNullOrEmpty(accept))
        req.Accept = accept;
      if (!string.IsNullOrEmpty(contentType))
        req.ContentType = contentType;
      // Unlike the other options, keepAlive is always applied.
      req.KeepAlive = keepAlive;
      if (credential != null)
        req.Credentials = credential;
      // Headers.Add throws for restricted headers such as Accept or Content-Type. Those must go
      // through their own parameters.
      if (headers != null)
        foreach (var header in headers)
          req.Headers.Add(header.Key, header.Value);
      return req;
    }

    /// <summary>
    /// Configures the specified <paramref name="request"/> to perform a network read operation.
    /// </summary>
    /// <param name="request">The <see cref="HttpWebRequest"/> to perform the read operation with.</param>
    /// <param name="requestData">
    /// Any data to write with the request. This is typically not used and will rarely have any value.
    /// </param>
    /// <returns>The string contents of the <see cref="HttpWebResponse.GetResponseStream"/>.</returns>
    public static string GetStringResponse(this HttpWebRequest request, string requestData = null)
    {
      // A body needs a method that allows one. With the default GET, GetRequestStream throws.
      if (!string.IsNullOrEmpty(requestData))
      {
        var data = System.Text.Encoding.UTF8.GetBytes(requestData);
        // ContentLength has to be set before the request stream is opened.
        request.ContentLength = data.Length;
        using (var requestStream = request.GetRequestStream())
          requestStream.Write(data, 0x0, data.Length);
      }
      // A non-success status code surfaces as a WebException from GetResponse, not as a returned
      // body.
      using (var response = request.GetResponse())
      using (var streamReader = new StreamReader(response.GetResponseStream()))
      {
        return streamReader.ReadToEnd();
      }
    }

    /// <summary>
    /// Configures the specified <paramref name="request"/> to perform a network read operation.
    /// </summary>
    /// <param name="request">The <see cref="HttpWebRequest"/> to perform the read operation with.</param>
    /// <param name="headerName">The name of the HTTP header to retrieve from the response.</param>
    /// <param name="requestData">
    /// Any data to write with the request. This is typically not used and will rarely have any value.
    /// </param>
    /// <returns>The string contents of the <paramref name="headerName"/>.</returns>
    public static string GetResponseHeader(this HttpWebRequest request, string headerName, string requestData = null)
    {
      if (!string.IsNullOrEmpty(requestData))
      {
        var data = System.Text.Encoding.UTF8.GetBytes(requestData);
        request.ContentLength = data.Length;
        using (var requestStream = request.GetRequestStream())
          requestStream.Write(data, 0x0, data.Length);
      }

      using (var response = request.GetResponse())
      {
        // Null when the response has no header of that name.
        var headValue = response.Headers[headerName];
        response.Close();
        return headValue;
      }
    }

    /// <summary>
    /// Configures the specified <paramref name="request"/> to perform a network read operation.
    /// </summary>
    /// <param name="request">The <see cref="HttpWebRequest"/> to perform the read operation with.</param>
    /// <param name="requestData">
    /// Any data to write with the request. This is typically not used and will rarely have any value.
    /// </param>
    /// <returns>The XML response of the <see cref="HttpWebResponse.GetResponseStream"/> as an <see cref="XDocument"/>.</returns>
    public static XDocument GetXmlResponse(this HttpWebRequest request, string requestData = null)
    {
      if (!string.IsNullOrEmpty(requestData))
      {
        var data = System.Text.Encoding.UTF8.GetBytes(requestData);
        request.ContentLength = data.Length;
        using (var requestStream = request.GetRequestStream())
          requestStream.Write(data, 0x0, data.Length);
      }

      using (var response = request.GetResponse())
      using (var stream = response.GetResponseStream())
      {
        // Throws if the body is not well-formed XML.
        return XDocument.Load(stream);
      }
    }

    /// <summary>
    /// Overwrites any method or content type already set on the request. The caller owns the
    /// returned response and must dispose it.
    /// </summary>
    public static HttpWebResponse PostForm(this HttpWebRequest request, string contentType, byte[] formData)
    {
      request.Method = "POST";
      request.ContentType = contentType;
      request.ContentLength = formData.Length;
      using (var requestStream = request.GetRequestStream())
      {
        requestStream.Write(formData, 0, formData.Length);
        requestStream.Close();
      }
      return request.GetResponse() as HttpWebResponse;
    }

    public static HttpWebResponse PostMultipartForm(this HttpWebRequest webRequest,
      Dictionary<string, object> postParameters, List<FileParameter> files)
    {
      // The boundary is the current tick count in hex. For example, 4096 ticks would give "1000".
      var boundary = DateTime.Now.Ticks.ToString("x");
      var contentType = "multipart/form-data; boundary=" + boundary;
      var formData = GetMultipartFormData(postParameters, files, boundary);
      return webRequest.PostForm(contentType, formData);
    }

    /// <summary>
    /// Each part is "--boundary", its headers, a blank line, the value and CRLF. The body closes
    /// with "--boundary--".
    /// </summary>
    private static byte[] GetMultipartFormData(Dictionary<string, object> postParameters,
      List<FileParameter> fileParameters, string boundary)
    {
      using (Stream formDataStream = new MemoryStream())
      {
        if (postParameters != null)
        {
          foreach (var postParameter in postParameters)
          {
            // Values go through string interpolation, so a null value becomes an empty string.
            var postData = $"--{boundary}\r\nContent-Disposition: form-data; name=\"{postParameter.Key}\"\r\n\r\n{postParameter.Value}\r\n";
            formDataStream.Write(System.Text.Encoding.UTF8.GetBytes(postData), 0, System.Text.Encoding.UTF8.GetByteCount(postData));
          }
        }

        // Text fields always come before files in the body.
        if (fileParameters != null && fileParameters.Count > 0)
        {
          foreach (var fileParameter in fileParameters)
          {
            // FilePath goes into filename exactly as given. A null FilePath makes GetMimeType
            // throw ArgumentException.
            var fileHeader =
              $"--{boundary}\r\nContent-Disposition: form-data; name=\"{fileParameter.ParameterName}\"; filename=\"{fileParameter.FilePath}\";\r\nContent-Type: {GetMimeType(fileParameter.FilePath)}\r\n\r\n";
            formDataStream.Write(System.Text.Encoding.UTF8.GetBytes(fileHeader), 0,
              System.Text.Encoding.UTF8.GetByteCount(fileHeader));
            // Content must be non-null.
            formDataStream.Write(fileParameter.Content, 0, fileParameter.Content.Length);
            formDataStream.Write(System.Text.Encoding.UTF8.GetBytes("\r\n"), 0,
              System.Text.Encoding.UTF8.GetByteCount("\r\n"));
          }
        }
        var trailer = "--" + boundary + "--\r\n";
        formDataStream.Write(System.Text.Encoding.UTF8.GetBytes(trailer), 0,
          System.Text.Encoding.UTF8.GetByteCount(trailer));
        // Rewinds to the start before copying the whole buffer out.
        formDataStream.Position = 0;
        var formData = new byte[formDataStream.Length];
        formDataStream.Read(formData, 0, formData.Length);
        formDataStream.Close();
        return formData;
      }
    }

    public static string GetMimeType(string fileName)
    {
      var extension = Path.GetExtension(fileName);
      // Path.GetExtension returns null only for a null path. A name without an extension gives an
      // empty string and falls through to octet-stream.
      if (extension == null)
        throw new ArgumentException("Invalid file format");
      // Matching ignores case, so "SCAN.PDF" gives "application/pdf".
      switch (extension.ToLower())
      {
        case ".pdf":
          return "application/pdf";
        case ".docx":
          return "application/msword";
        case ".jpg":
          return "image/jpeg";
      }
      return "application/octet-stream";
    }

    public static NetworkCredential BuildNetworkCredential(string userName, string password)
    {
      var networkCredential = new NetworkCredential();
      // Splits only when the backslash comes after the first character. "CORP\jdoe" gives domain
      // "CORP" and user "jdoe". A leading backslash keeps the whole string as the user name.
      if (userName.IndexOf(@"\", StringComparison.Ordinal) > 0)
      {
        // Empty parts are dropped, so "CORP\\jdoe" still gives "CORP" and "jdoe". Text after a
        // second separator is ignored.
        var strings = userName.Split(new[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
        networkCredential.UserName = strings[1].Trim();
        networkCredential.Domain = strings[0].Trim();
      }
      else
        networkCredential.UserName = userName;
      networkCredential.Password = password;
      return networkCredential;
    }
  }
}
