/*
 * Checks that the command pool splits a buffer into whole commands in order and returns null at a
 * command whose data is cut short.
 */
using System;
using System.Linq;
using System.Text;
using TestGwd;
using Xunit;

public class CommandPoolTests
{
    static byte[] wire(int code, string data)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(data);
        // Builds the layout the pool reads: a 4-byte code, a 4-byte data length, then UTF-8 data,
        // all in BitConverter's byte order.
        return BitConverter.GetBytes(code).Concat(BitConverter.GetBytes(bytes.Length)).Concat(bytes).ToArray();
    }

    [Fact]
    public void SplitsWholeCommandsAndStopsAtACutOffOne()
    {
        byte[] third = wire(TestGwdCommand.CMD_REQ_STEP, "<cut />");
        byte[] buffer = wire(TestGwdCommand.CMD_REQ_SPEED, "fast")
            .Concat(wire(TestGwdCommand.CMD_RES_SUCCESS, ""))
            .Concat(third.Take(third.Length - 1)).Concat(new byte[16]).ToArray();
        // The pool is told to stop 16 bytes early. "<cut />" is 7 bytes but only 6 lie inside that
        // length, so the third command is incomplete; counting the zero padding would wrongly
        // complete it.
        TestGwdCommandPool pool = new TestGwdCommandPool(buffer, buffer.Length - 16);

        TestGwdCommand first = pool.getNextCommand();
        Assert.Equal(TestGwdCommand.CMD_REQ_SPEED, first.getCommand());
        Assert.Equal("fast", Encoding.UTF8.GetString(first.getData()));
        Assert.Equal(TestGwdCommand.CMD_RES_SUCCESS, pool.getNextCommand().getCommand());
        Assert.Null(pool.getNextCommand());
    }
}
