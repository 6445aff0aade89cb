using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        // valueA: the application server as host:port; valueB: the service's name.
        public ServiceWrapper(string valueA, string valueB)
        {
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), "net.tcp://" + valueA + "/" + valueB).CreateChannel();
        }
    }
}
