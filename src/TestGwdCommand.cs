/*
 * Holds one protocol command, a code plus a payload that grows with each addData call, and
 * serializes it onto its socket. write sends the code, the payload length and the payload in a
 * single Send. Commands parsed from received bytes are built with a null socket and are only read.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace TestGwd
{
    /// <summary>
    /// One command of the protocol with the peer. On the wire: the command code, the data length
    /// (both 4-byte ints as BitConverter writes them), then the data.
    /// </summary>
    class TestGwdCommand
    {
        public const int HEADER_SIZE = 8;

        public const int CMD_REQ_STEP = 1;
        public const int CMD_RES_SUCCESS = 2;
        public const int CMD_RES_FAIL = 3;
        public const int CMD_REQ_MINIMIZE = 4;
        public const int CMD_REQ_START_TEST = 5;
        public const int CMD_REQ_SPEED = 6;
        public const int CMD_REQ_EXIT = 7;

        private Socket      socket;
        private int         command;
        private List<byte>  data = new List<byte>();

        public TestGwdCommand(Socket socket)
        {
            this.socket = socket;
        }

        public void setCommand(int command)
        {
            this.command = command;
        }

        public int getCommand()
        {
            return command;
        }

        public byte[] getData()
        {
            // Returns a new array, so changes to it do not reach the stored payload.
            return data.ToArray();
        }

        public void addData(byte[] bytes)
        {
            data.AddRange(bytes);
        }

        public void write()
        {
            // A 3-byte payload yields an 11-byte packet: 4 bytes of code, 4 of length, then 3 of
            // data.
            List<byte> packet = new List<byte>(HEADER_SIZE + data.Count);
            packet.AddRange(BitConverter.GetBytes(command));
            packet.AddRange(BitConverter.GetBytes(data.Count));
            packet.AddRange(data);
            socket.Send(packet.ToArray());
        }
    }
}
