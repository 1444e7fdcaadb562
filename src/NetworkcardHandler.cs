using System.Linq;
using System.Net.NetworkInformation;

namespace ET9300Utilities
{
    /// <summary>
    /// A network card of this machine.
    /// </summary>
    public class NetworkcardHandler
    {
        /// <summary>
        /// Read once, so every call returns the same objects and a card can be matched by reference.
        /// </summary>
        private static NetworkcardHandler[] _Networkcards;

        public NetworkInterface Nic { get; }

        private NetworkcardHandler(NetworkInterface nic)
        {
            Nic = nic;
        }

        /// <summary>
        /// Gets the network cards of this machine.
        /// </summary>
        public static NetworkcardHandler[] GetNetworkcards()
        {
            if (_Networkcards == null)
                _Networkcards = NetworkInterface.GetAllNetworkInterfaces().Select(x => new NetworkcardHandler(x)).ToArray();
            return _Networkcards;
        }
    }
}
