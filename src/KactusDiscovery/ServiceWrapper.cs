using System.ServiceModel;

namespace KactusDiscovery
{
    // Abre el canal WCF hacia el servidor de aplicaciones Kactus: valueA es el host, valueB el puerto.
    public class ServiceWrapper<T>
    {
        private T g_channel;

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            g_channel = factory.CreateChannel();
        }

        public T Channel
        {
            get { return g_channel; }
        }
    }
}
