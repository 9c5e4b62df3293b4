using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// A response whose body is the value of type T (a list is written as a JSON array).
    /// </summary>
    public class HttpResponseMessageWrapper<T> : ObjectResult
    {
        public HttpResponseMessageWrapper(T value) : base(value)
        {
        }
    }
}
