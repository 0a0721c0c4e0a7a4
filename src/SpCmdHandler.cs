/*
 * Builds command frames for the card reader and writes them to the serial port through
 * SerialPortHandler. Every frame is 0x0A, the device address, a length byte, the command code, any
 * payload, then a checksum byte. The length byte counts the bytes after it: command, payload and
 * checksum. For example, SetDeviceNewAddr uses 0x03 for command, device id and checksum.
 */
using System;

namespace TeachMidDll
{
    public class SpCmdHandler
    {

        /// <summary>
        /// 0x9c命令
        /// </summary>
        public static void QueryDeviceStatus(byte addr)
        {
 
            byte[] cmds = new byte[] { 0x0A, addr, 0x02, (byte)CmdEnum.QueryDeviceStatus, 0x00 };
 
            // The checksum byte must be filled last, after every other byte is set, because ComCrc
            // sums all bytes except the final one.
            cmds[cmds.Length - 1] = Common.ComCrc(cmds);

            SerialPortHandler.Instance.SendToPort(cmds);
             
             
        }

        /// <summary>
        /// 读写器查询刷卡数据命令
        /// </summary>
        public static void QueryCards(byte addr)
        {
            byte[] cmds = new byte[] { 0x0A, addr, 0x02, (byte)CmdEnum.QueryCards, 0x00 };
            cmds[cmds.Length - 1] = Common.ComCrc(cmds);
            SerialPortHandler.Instance.SendToPort(cmds);
        }


        /// <summary>
        /// 子设备重新编地址
        /// </summary>
        public static void SetDeviceNewAddr(byte addr, byte deviceid)
        {

            byte[] cmds = new byte[] { 0x0A, addr, 0x03, (byte)CmdEnum.SetDeviceNewAddr, deviceid, 0x00 }; 
            cmds[cmds.Length - 1] = Common.ComCrc(cmds);
            SerialPortHandler.Instance.SendToPort(cmds);
        }
        /// <summary>
        /// 设备校时
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="times"></param>
        public static void SetDeviceTime(byte addr, byte[] times)
        {
            // times holds three bytes, high to low, and is written in reverse after a zero byte,
            // low byte first; it needs at least three elements.
            byte[] cmds = new byte[] { 0x0A, addr, 0x06, (byte)CmdEnum.SetDeviceTimes, 0x00, times[2], times[1], times[0], 0x00 }; 
            cmds[cmds.Length - 1] = Common.ComCrc(cmds); 
            SerialPortHandler.Instance.SendToPort(cmds);
        }

        /// <summary>
        /// 设备校时公共方法
        /// </summary>
        public static void SetDeviceTime(byte addr)
        {
            DateTime currentDt = DateTime.Now;
            // Seconds since midnight are packed into three bytes via a six-digit hex string.
            // Example: 13:30:15 is 48615 = 0xBDE7, padded to "00bde7", giving sendTime {0x00,
            // 0xBD, 0xE7}, so the frame carries 0x00, 0xE7, 0xBD, 0x00. The largest value, 86399 =
            // 0x1517F, still fits.
            int totalseconds = currentDt.Hour * 3600 + currentDt.Minute * 60 + currentDt.Second;
            string hexsend = Convert.ToString(totalseconds, 16);
            byte[] sendTime = new byte[3];
            hexsend = hexsend.PadLeft(6, '0');
            sendTime[2] = Convert.ToByte(hexsend.Substring(4, 2), 16);
            sendTime[1] = Convert.ToByte(hexsend.Substring(2, 2), 16);
            sendTime[0] = Convert.ToByte(hexsend.Substring(0, 2), 16);
            // Records the time-setting command as the current state before the frame is sent.
            Parameters.CurrentState = (byte)CmdEnum.SetDeviceTimes;
            SetDeviceTime(addr, sendTime);
        }
        /// <summary>
        /// 读取卡的当前时间
        /// </summary>
        /// <returns></returns>
        public static void QueryDeviceCurrentTime(byte addr)
        {
            byte[] cmds = new byte[] { 0x0A, addr, 0x02, (byte)CmdEnum.QueryDeviceCurrentTime, 0x00 }; 
            cmds[cmds.Length - 1] = Common.ComCrc(cmds); 
            SerialPortHandler.Instance.SendToPort(cmds);
        }

        /// <summary>
        /// 读写器二进制表示区分类型
        /// 读写器内置卡查询命令
        /// -------------------------------
        /// 0 - 预留
        /// 1 - 预留
        /// 2 - 预留
        /// 3 - 有效卡
        /// 4 - 应答卡
        /// 5 - 息屏卡
        /// 6 - 跳过卡
        /// 7 - 定屏卡
        /// ------------------------------ 
        /// 只需把 有效卡的数量 用HEX格式传进该函数即可
        /// </summary>
        /// <returns></returns>
        public static void QueryInnerCards(byte addr, byte type, byte[] cardindex)
        {
            // cardindex needs two bytes and is written in reverse order, index 1 first.
            byte[] cmds = new byte[] { 0x0A, addr, 0x05, (byte)CmdEnum.QueryInnerCards, type, cardindex[1], cardindex[0], 0x00 };
            cmds[cmds.Length - 1] = Common.ComCrc(cmds);
            SerialPortHandler.Instance.SendToPort(cmds);
        }
        /// <summary>
        /// 读写器内置卡增加卡
        /// </summary>
        public static void AddSingleInnerCard(byte addr, byte type, byte[] tid)
        {
            // tid needs four bytes and is written in reverse, tid[3] first; SetWorkMode's paras
            // follow the same rule.
            byte[] cmds = new byte[] { 0x0A, addr, 0x07, (byte)CmdEnum.AddSingleInnerCard, type, tid[3], tid[2], tid[1], tid[0], 0x00 };
            cmds[cmds.Length - 1] = Common.ComCrc(cmds);
            SerialPortHandler.Instance.SendToPort(cmds);
        }

        /// <summary>
        /// 清空所有内置卡
        /// </summary>
        public static void ClearAllCards(byte addr)
        {
            byte[] cmds = new byte[] { 0x0A, addr, 0x02, (byte)CmdEnum.ClearAllCards, 0x00 };
            cmds[cmds.Length - 1] = Common.ComCrc(cmds);
            SerialPortHandler.Instance.SendToPort(cmds);
        }

        /// <summary>
        /// 设置工作模式
        /// </summary>
        public static void SetWorkMode(byte addr, byte mode, byte[] paras)
        {
            byte[] cmds = new byte[] { 0x0A, addr, 0x07, (byte)CmdEnum.SetWorkMode, mode, paras[3], paras[2], paras[1], paras[0], 0x00 };
            cmds[cmds.Length - 1] = Common.ComCrc(cmds);
            SerialPortHandler.Instance.SendToPort(cmds);
        }

    }
}
