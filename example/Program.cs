using System;
using System.Threading.Tasks;
using TeachMidDll;

// The library's example. With no arguments, the teaching mode: Teach.openCOM finds the reader and
// each new Teach.getlist is printed once a second. With <ip> <port> <serialport>, the platform
// mode: a MainSocket server sends the reader's answers to its clients as "RTE..." messages.
// Either mode runs until a line is typed or standard input ends.
new LogClear().ClearOldLog();
Task<string> stop = Task.Run(Console.ReadLine);
if (args.Length == 3)
{
    MainSocket server = new MainSocket();
    server.ReceiveEvent += (sender, e) => Console.WriteLine("socket: " + e.RecStr.TrimEnd());
    server.Start(args[0], args[1]);
    SerialPortHandler.Instance.init(args[2], 19200);
    SerialPortHandler.Instance.ReceiveFromComEvent += BusinessHandler.Instance_ReceiveEvent;
    Console.WriteLine("open: " + SerialPortHandler.Instance.Open());
    Console.WriteLine("listening on " + args[0] + ":" + args[1]);
    while (!stop.Wait(250))
    {
        SpCmdHandler.QueryCards(0xff);
    }
    SerialPortHandler.Instance.Close();
    return;
}
bool open = Teach.openCOM();
Console.WriteLine("open: " + open);
if (!open)
{
    return;
}
while (!stop.Wait(1000))
{
    string list = Teach.getlist();
    if (list != null)
    {
        Console.WriteLine(list);
    }
}
Console.WriteLine("close: " + Teach.closeCOM());
