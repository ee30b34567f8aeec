/*
 * Web call result: Success flag, parsed Data, and failure Message.
 */
namespace DalroNia.Services
{
    public class WebServiceResponse<T>
    {
        public T Data { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
