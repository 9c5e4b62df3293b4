/*
 * Sends one templated SMS to several numbers in one request. It reads the TencentSms settings and
 * builds a new client on each call.
 */
using Microsoft.Extensions.Configuration;
using TencentCloud.Common;
using TencentCloud.Sms.V20210111;
using TencentCloud.Sms.V20210111.Models;

namespace NORNEZA.Utility
{
    /// <summary>
    /// Sends a templated SMS through Tencent Cloud SMS, with the account of the "TencentSms"
    /// settings.
    /// </summary>
    public class TencentSendSMS
    {
        public SendSmsResponse sendSMS(string templateId, string[] phoneNumbers, string[] templateParams)
        {
            IConfigurationSection settings = ConfigurationManager.Configuration.GetSection("TencentSms");
            var client = new SmsClient(new Credential { SecretId = settings["SecretId"], SecretKey = settings["SecretKey"] }, settings["Region"]);
            // The answer holds one status per number, so callers must check each Code rather than
            // only whether the call returned.
            return client.SendSmsSync(new SendSmsRequest
            {
                SmsSdkAppId = settings["SdkAppId"],
                SignName = settings["SignName"],
                TemplateId = templateId,
                PhoneNumberSet = phoneNumbers,
                TemplateParamSet = templateParams
            });
        }
    }
}
