/*
 * Defines holders for two frame layouts and for the card records that Teach collects. Transfer
 * turns a 14-byte frame into a text message. The message is "RTE", a random 4-digit order number,
 * version "1", the receiver address in decimal padded to 18, the length "0023", the command
 * number, then the card number, question number and answer as fixed-width decimals. A 4-digit
 * uppercase hex CRC16 of the ASCII text ends it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TeachMidDll
{
    public class SolvonexProtocol
    {
        public byte Head { set; get; }

        public byte[] ReaceverAddr = new byte[2];

        public byte ContenLen { set; get; }

        public byte[] CardNum = new byte[4];

        public byte CmdNum { set; get; }

        public byte Flag { set; get; }

        public byte QuestionNum { set; get; }

        public byte[] Answer = new byte[3];

        public byte Crc { set; get; }
    }

    public class ZenroVexProtocol
    {
        public string Head { set; get; }
        public string OrderNum { set; get; }
        public string Vsn { set; get; }
        public string ReceverId { set; get; }
        public string ContentLength { set; get; }
        public string CmdNum { set; get; }
        public string ContentDetail { set; get; }
        public string Crc { set; get; }

        public List<CardsProtocol> ListCard;
    }


    public class CardsProtocol
    {
        //标签答题器ID
        public string id { set; get; }
        //应答次数
        public string answernum { set; get; }
        //标签次数索引
        public int answernumSeq { set; get; }
        //标签应答类型类型
        public string answerType { set; get; }
        //标签答案内容
        public string answerresult { set; get; }
        //应答内容索引
        public int answerresultSeq { set; get; }
        //回复的标签类型01为答题器，10为进度器
        public string cardtype { set; get; }
        //标签按键值：1-9
        public string keyvalue { set; get; }
        //指令信息
        public string cardcmd { set; get; }
        public DateTime upTime { set; get; }

    }

    public class Transfer
    {
        static Random random = new Random();

        public string byteToHexStr(byte[] bytes)
        {
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Each byte becomes two uppercase hex digits, so {0x01, 0xAB} gives "01AB".
                    // Null gives an empty string.
                    returnStr += bytes[i].ToString("X2");
                }
            }
            return returnStr;
        }

        /// <summary>
        /// Reads a 14-byte frame from a string that holds one frame byte a character (ISO-8859-1),
        /// so bytes above 0x7F pass through unchanged; a string shorter than 14 characters throws.
        /// </summary>
        public string ZK2NL(string item)
        {
            byte[] itemArray = Encoding.GetEncoding("ISO-8859-1").GetBytes(item);
            SolvonexProtocol zkpro = new SolvonexProtocol();
            zkpro.Head = itemArray[0];
            Array.Copy(itemArray, 1, zkpro.ReaceverAddr, 0, 2);
            zkpro.ContenLen = itemArray[3];
            Array.Copy(itemArray, 4, zkpro.CardNum, 0, 4);
            zkpro.CmdNum = itemArray[8];
            zkpro.Flag = itemArray[9];
            zkpro.QuestionNum = itemArray[10];
            Array.Copy(itemArray, 11, zkpro.Answer, 0, 3);
            zkpro.Crc = itemArray[13];
            return ZK2NL(zkpro);
        }

        public string ZK2NL(SolvonexProtocol item)
        {
            ZenroVexProtocol nlpro = new ZenroVexProtocol();
            nlpro.Head = "RTE";
            // Random.Next with an upper bound of 9999 excludes 9999. All calls share one Random,
            // so calls close together do not repeat its seed.
            nlpro.OrderNum = random.Next(0, 9999).ToString().PadLeft(4, '0');
            nlpro.Vsn = "1";
            // The two address bytes are read high byte first, so {0x01, 0x02} gives "0102", which
            // is 258. The result is then padded with spaces on the right to 18 characters.
            nlpro.ReceverId = Convert.ToInt64(byteToHexStr(item.ReaceverAddr), 16).ToString().PadRight(18, ' ');
            nlpro.ContentLength = "0023";
            nlpro.CmdNum = item.CmdNum.ToString().PadLeft(2, '0');
            // Four card bytes fit in 10 digits, one question byte in 3, and three answer bytes, at
            // most 16777215, in 8. That always makes 21 characters, so with a two-digit CmdNum the
            // content is the 23 that ContentLength states.
            nlpro.ContentDetail = Convert.ToInt64(byteToHexStr(item.CardNum), 16).ToString().PadLeft(10, '0') + item.QuestionNum.ToString().PadLeft(3, '0') + Convert.ToInt64(byteToHexStr(item.Answer), 16).ToString().PadLeft(8, '0');
            StringBuilder sb = new StringBuilder();
            sb.Append(nlpro.Head);
            sb.Append(nlpro.OrderNum);
            sb.Append(nlpro.Vsn);
            sb.Append(nlpro.ReceverId);
            sb.Append(nlpro.ContentLength);
            sb.Append(nlpro.CmdNum);
            sb.Append(nlpro.ContentDetail);
            byte[] data = Encoding.ASCII.GetBytes(sb.ToString());
            // The CRC covers every character before it and is appended as uppercase hex,
            // zero-padded to 4 digits.
            nlpro.Crc = Convert.ToString(Crc16.CRC16(data, data.Length), 16).ToUpper().PadLeft(4, '0');
            sb.Append(nlpro.Crc);
            return sb.ToString();
        }

        public SolvonexProtocol NL2ZK(string item)
        {
            return null;
        }

        public SolvonexProtocol NL2ZK(ZenroVexProtocol item)
        {
            return null;
        }

        public ZenroVexProtocol SpReply2NL(SpReply spReply)
        {
            ZenroVexProtocol nlpro = null;
            try
            {
            }
            catch (Exception)
            {
                nlpro = null;
            }
            return nlpro;
        }
    }

    class SolvonexHandler
    {

    }

}
