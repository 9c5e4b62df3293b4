// Stand-in for DevExtreme.AspNet.Data (not served here): the load options a grid sends with a
// request. The jobs take them and read none of them, so it carries no member.
namespace DevExtreme.AspNet.Data
{
    public class DataSourceLoadOptionsBase
    {
    }
}
