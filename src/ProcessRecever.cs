/*
 * Forwards text to every TCP client held in HtSocket. Run is a polling loop that takes one queued
 * item per second from ReceverDataQueue, converts it with Transfer.ZK2NL and broadcasts the
 * result. Send broadcasts a ready-made message directly, as BusinessHandler.MainEnter does.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace TeachMidDll
{
    public class ProcessRecever
    {
        /// <summary>
        /// 辅助线程专门处理ReceverDataQueue中排队的数据，并将其发送到指定插口。
        /// </summary>
        public void Run()
        {
            Transfer transmit = new Transfer();
            while(true)
            {
                //睡眠1秒钟以便检查ReceverDataQueue中的数据
                Thread.Sleep(1000);
                //取出ReceverDataQueue中的数据
                string itemdata = ReceverDataQueue.Instance.Remove();
                // An empty queue returns null, so at most one item is forwarded per one-second
                // wake-up.
                if(string.IsNullOrEmpty(itemdata))
                {
                    continue;
                }
                string messageToSend = transmit.ZK2NL(itemdata);
                // Holding SyncRoot while enumerating keeps HtSocket.Add and Remove, which take the
                // same lock, from changing the table mid-loop. New connections and disconnects
                // wait until the broadcast ends.
                lock (HtSocket.Instance.htClient.SyncRoot)
                {
                    foreach (System.Collections.DictionaryEntry de in HtSocket.Instance.htClient)
                    {
                        try
                        {
                            HtSocket.Instance.GetItem(de.Key.ToString()).ClientSocket.Send(Encoding.ASCII.GetBytes(messageToSend));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A client whose send fails is skipped; the other clients still get the message.
        /// </summary>
        public static void Send(string msg)
        {
           
                // Uses the same lock as Run, so the two broadcasts never interleave on one socket.
                lock (HtSocket.Instance.htClient.SyncRoot)
                {
                    foreach (System.Collections.DictionaryEntry de in HtSocket.Instance.htClient)
                    {
                        try
                        {
                            HtSocket.Instance.GetItem(de.Key.ToString()).ClientSocket.Send(Encoding.ASCII.GetBytes(msg));
                            Common.WriteLog("[Socket Send]:" + msg);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
           
        }
    }
}
