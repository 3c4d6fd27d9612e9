/*
 * Builds a WCF client proxy for contract T over net.tcp with security mode None, addressed by
 * server, port and T's type name.
 */
using System.ServiceModel;

namespace KBeNivesBD.KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        private string g_server;
        private string g_port;

        public ServiceWrapper(string server, string port)
        {
            g_server = server;
            g_port = port;
        }

        public T Channel
        {
            get
            {
                string address = string.Format("net.tcp://{0}:{1}/{2}", g_server, g_port, typeof(T).Name);
                return new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address)).CreateChannel();
            }
        }
    }
}
