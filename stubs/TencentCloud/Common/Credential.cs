// Stand-in for the Tencent Cloud SDK (not served here): only the members this program calls.
namespace TencentCloud.Common
{
    /// <summary>The account key a client signs its requests with.</summary>
    public class Credential
    {
        public string SecretId { get; set; }

        public string SecretKey { get; set; }
    }
}
