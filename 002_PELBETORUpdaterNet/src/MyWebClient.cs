using System.Net;

namespace PELBETOR.UpdaterNet
{
    /// <summary>
    /// WebClient dùng để tải file từ Gas
    /// </summary>
    public class MyWebClient : WebClient
    {
    }
}
