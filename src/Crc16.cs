namespace TeachMidDll
{
    /// <summary>
    /// CRC-16/MODBUS: reflected polynomial 0xA001, initial value 0xFFFF, no final xor.
    /// </summary>
    public class Crc16
    {
        /// <summary>
        /// Computes the CRC over the first len bytes of data, e.g. the ASCII bytes of "123456789"
        /// give 0x4B37.
        /// </summary>
        public static int CRC16(byte[] data, int len)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x0001) != 0)
                        crc = (crc >> 1) ^ 0xA001;
                    else
                        crc >>= 1;
                }
            }
            return crc;
        }
    }
}
