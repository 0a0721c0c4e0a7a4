/*
 * Wraps the card reader's serial port as a singleton. init stores port settings, and Open applies
 * them and subscribes OnReceivedData, which reads the waiting bytes and raises ReceiveFromComEvent
 * for BusinessHandler's receive handlers. SendToPort writes command frames, opening the port first
 * if needed, and raises SendToComEvent.
 */
using System;
using System.Collections;
using System.Text;

using System.IO.Ports;
using NLog;

namespace TeachMidDll
{
    public class SerialPortHandler
    {
        //串口对象
        SerialPort _serialPort = new SerialPort();
        //接收数据
        ArrayList _receivedData = new ArrayList();
        //串口参数
        string _portName = "COM1";
        int _baudRate = 19200;
        /// <summary>
        /// Parity.None is the enum's zero value, so _parity starts as None until init sets it.
        /// </summary>
        Parity _parity;
        StopBits _stopBits = StopBits.One;
        int _databit = 8;

        //单例模式


        public static readonly SerialPortHandler Instance = new SerialPortHandler();

        /// <summary>
        /// 串口接收数据事件
        /// </summary>
        public event ReceiveFromComEventHandler ReceiveFromComEvent; //接收事件

        public event SendToComEventHandler SendToComEvent;//发送事件


        private SerialPortHandler()
        {
        }
        /// <summary>
        /// 初始化端口信息
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="baudRate"></param>
        public void init(string portName, int baudRate)
        {
            init(portName, baudRate, Parity.None, 8, StopBits.One);
        }
        /// <summary>
        /// Settings take effect only on the next successful Open; a port that is already open keeps
        /// its current settings.
        /// </summary>
        public void init(string portName, int baudRate, Parity parity, int databit, StopBits stopBits)
        {
            _portName = portName;
            _baudRate = baudRate;
            _parity = parity;
            _stopBits = stopBits;
            _databit = databit;
        }
        public bool Open()
        {

            try
            {
                // Returns false when the port is already open, so a second call neither reapplies
                // settings nor reopens it.
                if (_serialPort.IsOpen) return false;
                
                _serialPort.PortName = _portName;
                _serialPort.BaudRate = _baudRate;
                _serialPort.Parity = _parity;
                _serialPort.DataBits = _databit;
                _serialPort.StopBits = _stopBits;
                _receivedData = new ArrayList();
                //event
                _serialPort.DataReceived += new SerialDataReceivedEventHandler(OnReceivedData);
                _serialPort.Open();
                return true;
            }
            catch (Exception se)
            {
                Common.WriteLog(se.Message);
                return false;
            }
        }

        public void Close()
        {

            try
            {
                _serialPort.Close();
            }
            catch
            {

            }

        }
       
        /// <summary>
        /// 接收刷卡数据主动回调函数
        /// </summary>
        void OnReceivedData(object sender, SerialDataReceivedEventArgs e)
        {
            // SerialPort raises DataReceived on a secondary thread. Each event reads only what is
            // buffered at that moment, so one reply frame can be split across several events,
            // which is why BusinessHandler accumulates bytes.
            int count = _serialPort.BytesToRead;
            if (count == 0)
                return;
            byte[] all = new byte[count];
            _serialPort.Read(all, 0, count);
            if (ReceiveFromComEvent != null)
            {
                // ISO-8859-1 maps each byte to exactly one character, so RecStr has the same
                // length as RecStrByte.
                ReceiveFromComEvent(this, new ReceiveFromComEventArgs { RecStr = Encoding.GetEncoding("ISO-8859-1").GetString(all), RecStrByte = all });
            }

        }

        /// <summary>
        /// 控制器主动发送数据
        /// </summary>
        /// <param name="sendmsg"></param>
        public void SendToPort(byte[] sendmsg)
        {

            // Opens the port with the stored settings if it is closed, then writes the whole
            // frame.
            if (!_serialPort.IsOpen)
                Open();
            _serialPort.Write(sendmsg, 0, sendmsg.Length);
            if (SendToComEvent != null)
            {
                SendToComEvent(this, new SendToComEventArgs { SendStrByte = sendmsg });
            }
        }
        public void SendToPort(string msg)
        {
            // ASCII encoding turns characters above 127 into '?'.
            byte[] sendmsg = Encoding.ASCII.GetBytes(msg);
            SendToPort(sendmsg);
        }

    }
}
