// Stand-in for the maker's KactusDiscovery library: ServiceWrapper<T> opens a WCF channel of contract T
// over net.tcp (no security) to net.tcp://{server}/{serviceName}; Channel is that live proxy.
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string server, string serviceName)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + server + "/" + serviceName));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
