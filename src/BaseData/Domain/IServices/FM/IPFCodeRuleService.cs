using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.IServices.FM
{
    public interface IPFCodeRuleService
    {
        /// <summary>Count new serial codes of the filter's code type, comma-separated.</summary>
        string NewGenSerial(SystemCodeFilter filter);
    }
}
