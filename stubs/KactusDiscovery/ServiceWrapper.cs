// Stand-in for the service wrapper of the KactusDiscovery library, which can't be had here:
// Channel is a WCF session channel to net.tcp://{valueA}/{valueB}, where valueA is the server
// as host:port and valueB the service's path.
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
