using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the session channel of contract T to the service valueB published under the base
    /// address valueA (net.tcp, no security).
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly T channel;

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(valueA + valueB));
            channel = factory.CreateChannel();
        }

        public T Channel
        {
            get { return channel; }
        }
    }
}
