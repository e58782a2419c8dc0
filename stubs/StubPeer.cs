// Stand-in for the application under test (the peer): not the real application, it performs
// nothing. It listens on 127.0.0.1, accepts GWD test's connection, prints every command and
// answers each step with CMD_RES_SUCCESS, or CMD_RES_FAIL for the step given by --fail.
//
//   StubPeer PORT [--delay MS] [--fail N] [--drive]
//
// --delay MS  waits MS milliseconds before each answer (the time a step would take)
// --fail N    answers the Nth step received with CMD_RES_FAIL
// --drive     a second after connecting, sends CMD_REQ_MINIMIZE then CMD_REQ_START_TEST
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TestGwd
{
    static class StubPeer
    {
        static int Main(string[] args)
        {
            int port = int.Parse(args[0]);
            int delay = 0;
            int failAt = 0;
            bool drive = false;
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--delay")
                    delay = int.Parse(args[++i]);
                else if (args[i] == "--fail")
                    failAt = int.Parse(args[++i]);
                else if (args[i] == "--drive")
                    drive = true;
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Stand-in peer listening on 127.0.0.1:" + port);
            Socket socket = listener.AcceptSocket();
            listener.Stop();
            Console.WriteLine("Connected");

            if (drive)
            {
                // A minimize that arrives before the window is shown is lost under Mono.
                Thread.Sleep(1000);
                send(socket, TestGwdCommand.CMD_REQ_MINIMIZE);
                send(socket, TestGwdCommand.CMD_REQ_START_TEST);
            }

            byte[] buffer = new byte[65536];
            int steps = 0;
            while (true)
            {
                int received = socket.Receive(buffer);
                if (received == 0)
                {
                    Console.WriteLine("Connection closed");
                    return 0;
                }

                TestGwdCommandPool pool = new TestGwdCommandPool(buffer, received);
                for (TestGwdCommand command = pool.getNextCommand(); command != null; command = pool.getNextCommand())
                {
                    string text = Encoding.UTF8.GetString(command.getData());
                    switch (command.getCommand())
                    {
                        case TestGwdCommand.CMD_REQ_SPEED:
                            Console.WriteLine("Speed : " + text);
                            break;
                        case TestGwdCommand.CMD_REQ_STEP:
                            steps++;
                            Console.WriteLine("Step " + steps + " : " + text);
                            Thread.Sleep(delay);
                            send(socket, steps == failAt ? TestGwdCommand.CMD_RES_FAIL : TestGwdCommand.CMD_RES_SUCCESS);
                            break;
                        case TestGwdCommand.CMD_REQ_EXIT:
                            Console.WriteLine("Exit requested");
                            return 0;
                        default:
                            Console.WriteLine("Command " + command.getCommand() + " : " + text);
                            break;
                    }
                }
            }
        }

        static void send(Socket socket, int code)
        {
            TestGwdCommand command = new TestGwdCommand(socket);
            command.setCommand(code);
            command.write();
        }
    }
}
