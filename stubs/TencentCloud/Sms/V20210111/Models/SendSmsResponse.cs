// Stand-in for the Tencent Cloud SDK (not served here): only the members this program calls.
namespace TencentCloud.Sms.V20210111.Models
{
    /// <summary>The answer to a send: one status per phone number, in the request's order.</summary>
    public class SendSmsResponse
    {
        public SendStatus[] SendStatusSet { get; set; }
    }
}
