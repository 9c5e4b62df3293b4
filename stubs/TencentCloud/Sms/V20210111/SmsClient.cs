// Stand-in for the Tencent Cloud SDK (not served here): only the members this program calls.
// It sends nothing: it checks each request and records each message as a JSON file in the folder
// that the TENCENTCLOUD_SMS_OUTBOX environment setting names (by default tencentcloud-sms in the
// temporary folder), and answers per number.
using System.Text.Json;
using System.Text.RegularExpressions;
using TencentCloud.Common;
using TencentCloud.Sms.V20210111.Models;

namespace TencentCloud.Sms.V20210111
{
    public class SmsClient
    {
        private static readonly Regex PhoneNumber = new Regex(@"^\+?[1-9]\d{5,14}$");

        public SmsClient(Credential credential, string region)
        {
        }

        public SendSmsResponse SendSmsSync(SendSmsRequest request)
        {
            if (string.IsNullOrEmpty(request.TemplateId))
                throw new ArgumentException("MissingParameter: TemplateId");
            if (request.PhoneNumberSet == null || request.PhoneNumberSet.Length == 0)
                throw new ArgumentException("MissingParameter: PhoneNumberSet");
            string outbox = Environment.GetEnvironmentVariable("TENCENTCLOUD_SMS_OUTBOX") ?? Path.Combine(Path.GetTempPath(), "tencentcloud-sms");
            Directory.CreateDirectory(outbox);
            var statuses = new List<SendStatus>();
            foreach (string number in request.PhoneNumberSet)
            {
                if (number == null || !PhoneNumber.IsMatch(number))
                {
                    statuses.Add(new SendStatus { Code = "InvalidParameterValue.IncorrectPhoneNumber" });
                    continue;
                }
                var message = new { request.SmsSdkAppId, request.SignName, request.TemplateId, PhoneNumber = number, request.TemplateParamSet };
                File.WriteAllText(Path.Combine(outbox, Guid.NewGuid() + ".json"), JsonSerializer.Serialize(message));
                statuses.Add(new SendStatus { Code = "Ok" });
            }
            return new SendSmsResponse { SendStatusSet = statuses.ToArray() };
        }
    }
}
