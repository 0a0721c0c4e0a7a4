/*
 * Runs the TCP server that client programs connect to. Start binds and listens, then a background
 * accept thread registers each new client in HtSocket under its remote endpoint text and starts
 * one background receive thread per client. Received text, and a notice for each new connection,
 * are raised through ReceiveEvent. ProcessRecever broadcasts to the clients held in HtSocket.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NLog;

namespace TeachMidDll
{
    public class MainSocket
    {
        Logger m_log = NLog.LogManager.GetLogger("A001");
        Socket sck;

        public event ReceiveEventHandler ReceiveEvent; //接收事件
        public void Start(string serverIp, string serverPort)
        {
             
            // Bad IP or port text throws here, to the caller of Start, before any thread starts.
            IPEndPoint serverEp= new IPEndPoint(IPAddress.Parse(serverIp), Convert.ToInt32(serverPort));
            sck = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            sck.Bind(serverEp);
            sck.Listen(50);
            Thread acceptThread = new Thread(new ThreadStart(ConnectAccept));
            acceptThread.IsBackground = true;
            acceptThread.Start();
        }

        public void ConnectAccept()
        {
            while (true)
            {
                Socket clientSocket = sck.Accept();   //阻塞 接收客户端连接请求 
                // Keys are the remote endpoint text, so a new connection with the same endpoint
                // text overwrites the earlier entry.
                HtSocket.Instance.Add(clientSocket.RemoteEndPoint.ToString(), new SocketToken { ClientSocket = clientSocket });
                if (ReceiveEvent != null)
                {
                    ReceiveEventArgs args = new ReceiveEventArgs();
                    args.RecStr = "客户端连接：" + clientSocket.RemoteEndPoint.ToString() + "\r\n";
                    ReceiveEvent(this, args);
                }
                Common.WriteLog("有一客户端连接上：" + clientSocket.RemoteEndPoint.ToString() );
                Thread receiveThread = new Thread(new ParameterizedThreadStart(ReceiveMsg));
                receiveThread.IsBackground = true;
                receiveThread.Start(clientSocket);

            }

        }

        public void ReceiveMsg(object socket)
        {
            Socket clientSocket = socket as Socket;

            // Buffer size comes from RecBuffer (2048 by default) and caps how many bytes one
            // Receive returns.
            int buffer = Convert.ToInt32(Parameters.RecBuffer);
            while (true)
            {
                byte[] buff = new byte[buffer];
                int rs = -1;
                try
                {
                    // TCP keeps no message boundaries, so one Receive can hold part of a message
                    // or several messages; subscribers get each chunk as it arrived.
                    rs = clientSocket.Receive(buff); //receive会阻塞线程  

                } 
                catch (SocketException ex)
                {
                    m_log.Info("[Socket receive msg error] " + ex.Message + Environment.NewLine);
                    //检测到客户端断开  
                    HtSocket.Instance.Remove(clientSocket.RemoteEndPoint.ToString());
                    break;
                }
                catch (Exception ex)
                {
                    m_log.Info("[Socket receive msg error] " + ex.Message + Environment.NewLine);
                    //检测到客户端断开  
                    HtSocket.Instance.Remove(clientSocket.RemoteEndPoint.ToString());
                    break;
                }                 
                // Zero bytes means the client closed the connection; its entry is removed from
                // HtSocket so broadcasts stop going to it.
                if (rs == 0)                        //表示客户端连接中断  
                {
                    m_log.Info("[Socket client disconnected] "  + Environment.NewLine);
                     
                    HtSocket.Instance.Remove(clientSocket.RemoteEndPoint.ToString()); 
                    return;
                }
                // Only the rs bytes actually read are decoded; under ASCII, bytes above 127 become
                // '?'.
                String recvStr = Encoding.ASCII.GetString(buff, 0, rs);              
                m_log.Info("[Socket receive msg] " + recvStr + Environment.NewLine);              
                if (ReceiveEvent != null)
                {
                    ReceiveEventArgs args = new ReceiveEventArgs();
                    args.RecStr =recvStr;
                    ReceiveEvent(this, args);
                }

            }
        }
 
    }
}
