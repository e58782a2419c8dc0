using System;

namespace TestGwd
{
    /// <summary>
    /// Splits the bytes of one receive into the commands they hold, in order.
    /// </summary>
    class TestGwdCommandPool
    {
        private byte[]  buffer;
        private int     length;
        private int     offset = 0;

        public TestGwdCommandPool(byte[] buffer, int length)
        {
            this.buffer = buffer;
            this.length = length;
        }

        /// <summary>
        /// Returns null when no whole command is left.
        /// </summary>
        public TestGwdCommand getNextCommand()
        {
            if (length - offset < TestGwdCommand.HEADER_SIZE)
                return null;

            int dataLength = BitConverter.ToInt32(buffer, offset + 4);
            if (dataLength > length - offset - TestGwdCommand.HEADER_SIZE)
                return null;

            TestGwdCommand command = new TestGwdCommand(null);
            command.setCommand(BitConverter.ToInt32(buffer, offset));
            byte[] data = new byte[dataLength];
            Array.Copy(buffer, offset + TestGwdCommand.HEADER_SIZE, data, 0, dataLength);
            command.addData(data);
            offset += TestGwdCommand.HEADER_SIZE + dataLength;
            return command;
        }
    }
}
