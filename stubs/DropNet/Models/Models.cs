// Stand-in for DropNet's models (DropNet.Models): the sign-in token pair, an account's details and
// a stored file's metadata, with the members the project reads.
namespace DropNet.Models
{
    public class UserLogin
    {
        public string Token { get; set; }
        public string Secret { get; set; }
    }

    public class AccountInfo
    {
        public long uid { get; set; }
        public string email { get; set; }
    }

    public class MetaData
    {
        public string Path { get; set; }
    }

    public class ShareResponse
    {
        public string Url { get; set; }
    }
}
