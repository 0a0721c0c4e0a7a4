/*
 * Event argument types for text received over TCP, bytes written to the serial port, and bytes
 * read from it together with an ISO-8859-1 text form.
 */
using System;


namespace TeachMidDll
{
    public class ReceiveEventArgs : EventArgs
    {
        /// <summary>
        /// 接收到字符串信息
        /// </summary>
        public string RecStr { get; set; }        
    }    

    public class SendToComEventArgs : EventArgs
    {
        public byte[] SendStrByte;

        /// <summary>
        /// 发送的字符串信息
        /// </summary>
        public string SendStr { get; set; }
    }


    public class ReceiveFromComEventArgs : EventArgs
    {
        /// <summary>
        /// 接收到字符串信息
        /// </summary>
        public string RecStr { get; set; }

        /// <summary>
        /// 接收到字节信息
        /// </summary>
        public byte[] RecStrByte;
    }
}
