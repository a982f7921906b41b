using System.ServiceModel;

namespace ValreviaDiscovery
{
    /// <summary>
    /// Builds a channel of the contract T to the application server at valueA (host name or
    /// address), port valueB, over net.tcp at net.tcp://{valueA}:{valueB}/{name of T}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }

        /// <summary>
        /// A channel made by a ChannelFactory, so it is also an IClientChannel.
        /// </summary>
        public T Channel { get; private set; }
    }
}
