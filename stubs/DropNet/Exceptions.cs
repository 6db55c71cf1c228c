// Stand-in for DropNet (DropNet.Exceptions.DropboxException): a failed Dropbox call, carrying the
// response whose body is Dropbox's JSON error ({"error": "..."}).
using System;

namespace DropNet.Exceptions
{
    public class DropboxException : Exception
    {
        public DropboxException(DropboxResponse response)
            : base("Dropbox request failed: " + response.Content)
        {
            Response = response;
        }

        public DropboxResponse Response { get; private set; }
    }
}

namespace DropNet
{
    /// <summary>The answer to a Dropbox call; Content is its body.</summary>
    public class DropboxResponse
    {
        public string Content { get; set; }
    }
}
