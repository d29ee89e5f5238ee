/*
 * Represents a Bluetooth device address plus a service Guid as a socket endpoint and converts it
 * to and from a raw SocketAddress. Serialize writes the family at byte 0, the address from byte 2
 * and the Guid at bytes 10 to 25, and Create reads the same offsets back.
 */
namespace MidaRo.VehicleInterfaceWrappers.ELM327
{
    using System;
    using System.Net;
    using System.Net.Sockets;

    public sealed class BluetoothEndPoint
        : EndPoint
    {
        /// <summary>
        /// Returned by AddressFamily and written into byte 0 by Serialize; Create decodes only
        /// addresses whose family equals it.
        /// </summary>
        public static AddressFamily BluetoothAddressFamily = (AddressFamily)32;
        public static ProtocolType RfcommProtocolType = ProtocolType.Ggp;

        private ulong _address;
        private Guid _service;

        internal BluetoothEndPoint(ulong address, Guid service)
        {
            this.InitAddress(address);
            this.InitService(service);
        }

        public override AddressFamily AddressFamily
        {
            get { return BluetoothAddressFamily; }
        }

        public ulong Address => this._address;

        private void InitAddress(ulong value)
        {
            this._address = value;
        }

        public Guid Service => this._service;

        private void InitService(Guid value)
        {
            this._service = value;
        }

        public override EndPoint Create(SocketAddress socketAddress)
        {
            if (socketAddress == null)
            {
                throw new ArgumentNullException(nameof(socketAddress));
            }
            // Any other family is handed to the base Create.
            if (socketAddress.Family == this.AddressFamily)
            {
                int i;
                var btaddr = new Byte[8];
                for (i = 0; i < 8; i++)
                {
                    // Bytes 2 to 9 are read as the address and converted with BitConverter in the
                    // machine's byte order.
                    btaddr[i] = socketAddress[2 + i];
                }

                var value = BitConverter.ToUInt64(btaddr, 0);

                var svc = new Byte[16];
                for (i = 0; i < 16; i++)
                {
                    svc[i] = socketAddress[10 + i];
                }

                return new BluetoothEndPoint(value, new Guid(svc));
            }
            return base.Create(socketAddress);
        }



        public override SocketAddress Serialize()
        {
            // Thirty bytes hold the family, the address from byte 2, and the 16-byte Guid ending
            // at byte 25.
            var serialized = new SocketAddress(this.AddressFamily, 30);
            serialized[0] = (Byte)this.AddressFamily;
            int i;
            var addr = BitConverter.GetBytes(this.Address);
            // Only the first 6 bytes of the 64-bit address are copied; on a little-endian machine
            // these are the least significant ones.
            for (i = 0; i < 6; i++)
            {
                serialized[i + 2] = addr[i];
            }
            // With an empty service Guid, bytes 10 to 25 are not written.
            if (this.Service != Guid.Empty)
            {
                var svc = this.Service.ToByteArray();
                for (i = 0; i < 16; i++)
                {
                    serialized[i + 10] = svc[i];
                }
            }
            return serialized;
        }

        public override string ToString()
        {
            // The address becomes 12 lowercase, zero-padded hex digits, followed by the Guid in
            // its default format.
            return this.Address.ToString("x12")
                + ":" + this.Service.ToString("");
        }
    }
}
