using System.Net.Sockets;

namespace TestGwd
{
    /// <summary>
    /// The state of one receive: the buffer it fills and the socket it reads.
    /// </summary>
    class AsyncObject
    {
        public byte[] Buffer;
        public Socket WorkingSocket;

        public AsyncObject(int size)
        {
            Buffer = new byte[size];
        }
    }
}
