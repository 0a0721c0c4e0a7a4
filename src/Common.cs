/*
 * Shared helpers: the one-byte checksum for serial command frames, conversions between bytes and
 * uppercase hex or binary-digit strings, and logging through the NLog logger named A001.
 */
using System;

using NLog;

namespace TeachMidDll
{
    public class Common
    {

        /// <summary>
        /// 计算数据指令校验码
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static byte ComCrc(byte[] cmd)
        {
            int sum = 0;
            int len = cmd.Length;

            // Sums every byte except the last, which is the checksum slot. The result is the
            // two's-complement negation of that sum, so all frame bytes add to 0 mod 256. Example:
            // 0x0A+0x01+0x02 = 13; 13^0xFF = 242, +1 = 243, and 13+243 = 256.
            for (int i = 0; i < len - 1; i++)
            {
                sum = sum + cmd[i];
            }
            sum = sum % 256;
            
            byte result = (byte)(sum ^ 0xFF);
            // A sum of 0 mod 256 gives 0xFF here and a checksum of 0x00.
            if (result == 0xFF)
                result = 0x00;
            else
                result++;
            return result;
        }


        public static string BytesToHexStr(byte[] input)
        {
            string returnMessage = string.Empty;
            for (int i = 0; i < input.Length; i++)
            {
                returnMessage += Convert.ToString(input[i], 16).PadLeft(2, '0').ToUpper();
            }
            return returnMessage;
        }

        public static string ByteToHexStr(byte input)
        {
            return Convert.ToString(input, 16).PadLeft(2, '0').ToUpper();

        }

        public static byte[] HexStrToBytes(string input)
        {
            int number = input.Length / 2;
            // Odd-length input returns null, and non-hex characters make Convert.ToByte throw;
            // "0A1B" gives {0x0A, 0x1B}.
            if(input.Length%2!=0)
            {
                return null;
            }
            byte[] returnMessage = new byte[number];
            for (int i = 0; i < number; i++)
            {
                returnMessage[i] = Convert.ToByte(input.Substring(i * 2, 2),16);
            }
            return returnMessage;
        }



        /// <summary>
        /// 记录日志
        /// </summary>
        public static void WriteLog(string msg)
        {
            Logger m_log = NLog.LogManager.GetLogger("A001");
            m_log.Info(msg);
        }

        public static string BytesToBin(byte[] item)
        {
            string returnMsg = string.Empty;
            for (int i = 0; i < item.Length; i++)
            {
                // Each byte becomes eight digits, most significant bit first, e.g. 0x05 gives
                // "00000101". ZenrovexHandler depends on this fixed width when it slices bits by
                // position.
                returnMsg += Convert.ToString(item[i], 2).PadLeft(8, '0');
            }
            return returnMsg;
        }

        public static string ByteToBin(byte item)
        {
            return Convert.ToString(item, 2).PadLeft(8, '0');
        }

    }
}
