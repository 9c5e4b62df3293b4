// Stand-in for the Tencent Cloud SDK (not served here): only the members this program calls.
namespace TencentCloud.Sms.V20210111.Models
{
    /// <summary>How the message to one number went: "Ok", or an error code.</summary>
    public class SendStatus
    {
        public string Code { get; set; }
    }
}
