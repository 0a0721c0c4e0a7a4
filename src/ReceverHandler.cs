/*
 * Computes a one-byte checksum over a whole byte array.
 */
using System;
using System.Text;

namespace TeachMidDll
{
    class ReceverHandler
    {

        public byte GetCrc(byte[] items)
        {
            int sum = 0;

            foreach (byte item in items)
            {
                sum = sum + item;
            }

            // The checksum is the negation of the byte sum mod 256, e.g. a sum of 13 gives 243; a
            // sum divisible by 256 gives 0.
            int result = 256 - sum % 256;
            if (result == 256)
                return 0x00;
            return Convert.ToByte(result);
        }

        public void AnalyString(string rawData)
        {
            byte[] data = Encoding.ASCII.GetBytes(rawData);

        }
       

    }
}
