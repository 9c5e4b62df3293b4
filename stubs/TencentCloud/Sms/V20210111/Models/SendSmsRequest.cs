// Stand-in for the Tencent Cloud SDK (not served here): only the members this program calls.
namespace TencentCloud.Sms.V20210111.Models
{
    /// <summary>One templated message to one or more phone numbers.</summary>
    public class SendSmsRequest
    {
        public string SmsSdkAppId { get; set; }

        public string SignName { get; set; }

        public string TemplateId { get; set; }

        public string[] PhoneNumberSet { get; set; }

        public string[] TemplateParamSet { get; set; }
    }
}
