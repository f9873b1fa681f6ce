/*
 * Builds one WCF client channel for contract T over net.tcp with transport security, addressed as
 * server, port and T's type name, and Channel returns that same channel.
 */
using System.ServiceModel;

namespace KactusDiscovery
{
    // Abre el canal WCF hacia el servidor de aplicaciones Kactus.
    public class ServiceWrapper<T>
    {
        private T g_channel;

        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport),
                new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/" + typeof(T).Name));
            g_channel = factory.CreateChannel();
        }

        public T Channel
        {
            get { return g_channel; }
        }
    }
}
