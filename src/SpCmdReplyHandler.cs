/*
 * Turns reply frames read from the serial device into SpReply objects. AnalyseItemReply scans a
 * receive buffer for head values and finds each frame's end from the length byte two places after
 * the head. It keeps frames whose last byte equals Common.ComCrc of the frame and passes them to
 * AnalyseCmdReply, which dispatches on the command byte at offset 3 to a parser for that command.
 * Each parser repeats the command and check test, then copies fixed offsets into SpReply,
 * reversing multi-byte fields. Consumed bytes are removed from the caller's buffer in place, and
 * AnalyData later splits a reply's Data into 16-byte TidInfo records.
 */
using System;
using System.Collections;
using System.Linq;

namespace TeachMidDll
{
    public class SpCmdReplyHandler
    {
        /// <summary>
        /// Needs the 11-byte frame laid out as head, addr, len, cmd, status, mode, answer type,
        /// reserved, two Num bytes and check. There is no try block here, so a shorter array throws
        /// IndexOutOfRangeException; AnalyseCmdReply catches that and returns null.
        /// </summary>
        public static SpReply QueryDeviceStatusReply(byte[] item)
        {
            SpReply spReply = null;
            // Computed over the whole frame, and the result must equal the frame's last byte. A
            // null return means the command byte or this comparison did not match.
            byte check = Common.ComCrc(item);
            if (item[3] == (byte)CmdEnum.QueryDeviceStatusRep && check==item[item.Length-1])
            {
                spReply = new SpReply();

                spReply.Head=item[0];
                spReply.Addr=item[1];
                spReply.Len=item[2];
                spReply.Cmd=item[3];
                spReply.Status=item[4];

                spReply.Mode = item[5];
                spReply.AnswerType = item[6];
                spReply.Reserved = item[7];
                spReply.Num = item.Skip(8).Take(2).ToArray();
                // Reversal swaps the two bytes, so item[8]=0x01 and item[9]=0x02 give Num {0x02,
                // 0x01}.
                Array.Reverse(spReply.Num);
                // Check comes from fixed offset 10. In an 11-byte frame that is the last byte, the
                // one the check was compared with.
                spReply.Check=item[10];

                return spReply;
            }
            return spReply;
        }

        /// <summary>
        /// Reads only the five header bytes and the check at offset 5, so the frame is expected to
        /// be 6 bytes long.
        /// </summary>
        public static SpReply SetWorkModeReply(byte[] item)
        {
            SpReply spReply = null;
            byte check = Common.ComCrc(item);
            if (item[3] == (byte)CmdEnum.SetWorkModeRep && check==item[item.Length-1])
            {
                spReply = new SpReply();

                spReply.Head=item[0];
                spReply.Addr=item[1];
                spReply.Len=item[2];
                spReply.Cmd=item[3];
                spReply.Status=item[4];
                spReply.Check=item[5];
                return spReply;
            }
            return spReply;
        }

        public static SpReply SetDeviceNewAddrReply(byte[] item)
        {
            SpReply spReply = null;
            byte check = Common.ComCrc(item);
            if (item[3] == (byte)CmdEnum.SetDeviceNewAddrRep && check == item[item.Length - 1])
            {
                spReply = new SpReply();

                spReply.Head = item[0];
                spReply.Addr = item[1];
                spReply.Len = item[2];
                spReply.Cmd = item[3];
                spReply.Status = item[4];
                spReply.Check = item[5];
                return spReply;
            }
            return spReply;

        }

        public static SpReply QueryCardsReply(byte[] item)
        {
            SpReply spReply = null;
            byte check = Common.ComCrc(item);
            if (item[3] == (byte)CmdEnum.QueryCardsRep && check == item[item.Length - 1])
            {
                spReply = new SpReply();

                spReply.Head=item[0];
                spReply.Addr=item[1];
                spReply.Len=item[2];
                spReply.Cmd=item[3];
                spReply.Status=item[4];
                spReply.Count=item[5];
                // Takes 16 bytes for each record counted at offset 5, so a count of 2 gives bytes
                // 6 to 37. On a shorter frame, Take stops at the end of the array instead of
                // throwing. Data can then include the check byte and have a length that is not a
                // multiple of 16, which AnalyData treats as no records.
                spReply.Data = item.Skip(6).Take(16 * item[5]).ToArray();
                spReply.Check = item[item.Length - 1];
                return spReply;
            }
            return spReply;
        }

        public static SpReply QueryDeviceCurrentTimeReply(byte[] item)
        {
            SpReply spReply = null;
            byte check = Common.ComCrc(item);
            if (item[3] == (byte)CmdEnum.QueryDeviceCurrentTimeRep && check == item[item.Length - 1])
            {
                spReply = new SpReply();

                spReply.Head=item[0];
                spReply.Addr=item[1];
                spReply.Len=item[2];
                spReply.Cmd=item[3];
                spReply.Status=item[4];
                // Three bytes from offsets 5 to 7, stored in reverse order, so Time[0] is item[7].
                spReply.Time = item.Skip(5).Take(3).ToArray();
                Array.Reverse(spReply.Time);
                spReply.Check = item[item.Length - 1];

                return spReply;
            }
            return spReply;
        }

        public static SpReply QueryDeviceTimeReply(byte[] item)
        {
            SpReply spReply = null;
            byte check = Common.ComCrc(item);
            if (item[3] == (byte)CmdEnum.SetDeviceTimesRep && check == item[item.Length - 1])
            {
                spReply = new SpReply();

                spReply.Head=item[0];
                spReply.Addr=item[1];
                spReply.Len=item[2];
                spReply.Cmd=item[3];
                spReply.Status=item[4];
                spReply.Check = item[item.Length - 1];
                return spReply;
            }
            return spReply;
        }

        public static SpReply SetDeviceTimeReply(byte[] item)
        {
            // From here on the parsers catch their own exceptions, so an array too short for a
            // fixed offset gives null instead of throwing.
            try
            {
                SpReply spReply = null;
                byte check = Common.ComCrc(item);
                if (item[3] == (byte)CmdEnum.SetDeviceTimesRep && check == item[item.Length - 1])
                {
                    spReply = new SpReply();

                    spReply.Head = item[0];
                    spReply.Addr = item[1];
                    spReply.Len = item[2];
                    spReply.Cmd = item[3];
                    spReply.Status = item[4];
                    spReply.Check = item[item.Length - 1];
                    return spReply;
                }
                return spReply;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static SpReply QueryInnerCardsReply(byte[] item)
        {
            try
            {
                SpReply spReply = null;
                byte check = Common.ComCrc(item);
                if (item[3] == (byte)CmdEnum.QueryInnerCardsRep && check == item[item.Length - 1])
                {
                    spReply = new SpReply();

                    spReply.Head = item[0];
                    spReply.Addr = item[1];
                    spReply.Len = item[2];
                    spReply.Cmd = item[3];
                    spReply.Status = item[4];
                    // Type comes from offset 5. Index (6–7), Num (8–9) and Tid (10–13) are each
                    // stored reversed; Skip/Take shorten these arrays on a short frame rather than
                    // throwing.
                    spReply.Type = item[5];
                    spReply.Index = item.Skip(6).Take(2).ToArray();
                    Array.Reverse(spReply.Index);
                    spReply.Num = item.Skip(8).Take(2).ToArray();
                    Array.Reverse(spReply.Num);
                    spReply.Tid = item.Skip(10).Take(4).ToArray();
                    Array.Reverse(spReply.Tid);
                    spReply.Check = item[item.Length - 1];
                    return spReply;
                }
                return spReply;
            }
            catch (Exception)
            {
                return null;

            }
        }

        public static SpReply AddSingleInnerCardReply(byte[] item)
        {
            try
            {
                SpReply spReply = null;
                byte check = Common.ComCrc(item);
                if (item[3] == (byte)CmdEnum.AddSingleInnerCardRep && check == item[item.Length - 1])
                {
                    spReply = new SpReply();

                    spReply.Head = item[0];
                    spReply.Addr = item[1];
                    spReply.Len = item[2];
                    spReply.Cmd = item[3];
                    spReply.Status = item[4];
                    // Unlike QueryInnerCardsReply there is no Type byte, so Index is read from
                    // offsets 5–6 and Num from 7–8.
                    spReply.Index = item.Skip(5).Take(2).ToArray();
                    Array.Reverse(spReply.Index);
                    spReply.Num = item.Skip(7).Take(2).ToArray();
                    Array.Reverse(spReply.Num);
                    spReply.Check = item[item.Length - 1];
                    return spReply;
                }
                return spReply;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static SpReply ClearAllCardsReply(byte[] item)
        {
            try
            {
                SpReply spReply = null;
                byte check = Common.ComCrc(item);
                if (item[3] == (byte)CmdEnum.ClearAllCardsRep && check == item[item.Length - 1])
                {
                    spReply = new SpReply();

                    spReply.Head = item[0];
                    spReply.Addr = item[1];
                    spReply.Len = item[2];
                    spReply.Cmd = item[3];
                    spReply.Status = item[4];
                    spReply.Check = item[item.Length - 1];
                    return spReply;
                }
                return spReply;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static SpReply AutoGetCardsReply(byte[] item)
        {
            try
            {
                SpReply spReply = null;
                byte check = Common.ComCrc(item);
                if (item[3] == (byte)CmdEnum.ClearAllCardsRep && check == item[item.Length - 1])
                {
                    spReply = new SpReply();

                    spReply.Head = item[0];
                    spReply.Addr = item[1];
                    spReply.Len = item[2];
                    spReply.Cmd = item[3];
                    // No Status byte is read; Data is the 12 bytes directly after the command
                    // byte, fewer if the frame ends sooner.
                    spReply.Data = item.Skip(4).Take(12).ToArray();
                    spReply.Check = item[item.Length - 1];
                    return spReply;
                }
                return spReply;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static SpReply AutoGetConfigReply(byte[] item)
        {
            try
            {
                SpReply spReply = null;
                byte check = Common.ComCrc(item);
                if (item[3] == (byte)CmdEnum.AutoGetConfigureRep && check == item[item.Length - 1])
                {
                    spReply = new SpReply();

                    spReply.Head = item[0];
                    spReply.Addr = item[1];
                    spReply.Len = item[2];
                    spReply.Cmd = item[3];
                    // Fix sits at offset 4, where other replies carry Status.
                    spReply.Fix = item[4];
                    spReply.Check = item[item.Length - 1];
                    return spReply;
                }
                return spReply;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Dispatches a single complete frame, head through check byte, on the command byte at
        /// offset 3. Unknown commands give null, and so does a frame too short for its parser.
        /// </summary>
        public static SpReply AnalyseCmdReply(byte[] item)
        {
            //item包括帧头帧尾按区域检验后的
            try
            {
                // An array shorter than 4 throws here and is caught below, giving null.
                byte cmd = item[3];
                SpReply spReply = null;
                switch (cmd)
                {
                    case (byte)CmdEnum.QueryDeviceStatusRep:
                        spReply = QueryDeviceStatusReply(item);
                        break;
                    case (byte)CmdEnum.SetWorkModeRep:
                        spReply = SetWorkModeReply(item);
                        break;
                    case (byte)CmdEnum.SetDeviceNewAddrRep:
                        spReply = SetDeviceNewAddrReply(item);
                        break;
                    case (byte)CmdEnum.QueryCardsRep:
                        spReply = QueryCardsReply(item);
                        break;
                    case (byte)CmdEnum.QueryDeviceCurrentTimeRep:
                        spReply = QueryDeviceCurrentTimeReply(item);
                        break;
                    case (byte)CmdEnum.SetDeviceTimesRep:
                        spReply = SetDeviceTimeReply(item);
                        break;
                    case (byte)CmdEnum.QueryInnerCardsRep:
                        spReply = QueryInnerCardsReply(item);
                        break;
                    case (byte)CmdEnum.AddSingleInnerCardRep:
                        spReply = AddSingleInnerCardReply(item);
                        break;
                    case (byte)CmdEnum.ClearAllCardsRep:
                        spReply = ClearAllCardsReply(item);
                        break;
                    case (byte)CmdEnum.AutoGetConfigureRep:
                        spReply = AutoGetConfigReply(item);
                        break;
                    // A command byte with no case leaves spReply null, and the caller still adds
                    // that null to its list.
                    default:
                        break;
                }
                return spReply;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Elements of ReceiveArray are unboxed as byte in the check comparison, so the buffer must
        /// hold boxed byte values. Other element types throw InvalidCastException, which is not
        /// caught in this method. The returned RecArray is the same ArrayList that was passed in,
        /// trimmed.
        /// </summary>
        public static AnalyItem AnalyseItemReply(ArrayList ReceiveArray)
        {
            AnalyItem analyItem = new AnalyItem();

            analyItem.RecArray = ReceiveArray;
            analyItem.SpReplyItemList = new System.Collections.Generic.List<SpReply>();

            // With no head value in the buffer, the buffer is left as it is and the reply list is
            // empty.
            if (ReceiveArray.Contains(Parameters.ComSendHead))
            {
                System.Collections.Generic.List<int> HeadIndex = new System.Collections.Generic.List<int>();
                // First pass collects every position of the head value, including ones that turn
                // out to lie inside a frame's body.
                int IndexNext = 0;
                while (true)
                {
                    int index = ReceiveArray.IndexOf(Parameters.ComSendHead, IndexNext);
                    if (index == -1)
                        break;
                    else
                    {
                        HeadIndex.Add(index);
                        IndexNext = index + 1;
                    }
                }
                IndexNext = 0;
                for (int i = 0; i < HeadIndex.Count; i++)
                {
                    // A head value inside a frame already parsed is part of that frame.
                    if (HeadIndex[i] < IndexNext)
                        continue;
                    int indexLenbegin = HeadIndex[i] + 2;
                    if (ReceiveArray.Count > indexLenbegin)
                    {
                        // The length byte counts the bytes after itself up to and including the
                        // check. For example, a head at 0 with 8 at index 2 gives IndexLenend 10,
                        // an 11-byte frame at indices 0..10 with its check at index 10.
                        int IndexLenend = indexLenbegin + Convert.ToInt32(ReceiveArray[indexLenbegin]);
                        // The byte at IndexLenend must already be in the buffer; otherwise the
                        // frame is incomplete and this head is skipped for now.
                        if (ReceiveArray.Count > IndexLenend)
                        {
                            // A head value that appears in bytes not yet parsed can also be tried
                            // as a frame. Only the check comparison filters these out.
                            byte[] crebuff = new byte[IndexLenend + 1 - HeadIndex[i]];
                            // Copies head through check byte into a standalone array, which is the
                            // form AnalyseCmdReply and the per-command parsers expect.
                            ReceiveArray.CopyTo(HeadIndex[i], crebuff, 0, IndexLenend + 1 - HeadIndex[i]);

                            // The same test the per-command parsers repeat: the check value
                            // computed over the frame must equal its final byte.
                            if (Common.ComCrc(crebuff) == (byte)ReceiveArray[IndexLenend])
                            {
                                //解析的指令加入
                                SpReply spReply = AnalyseCmdReply(crebuff);
                                // AnalyseCmdReply can return null for an unknown command, a
                                // parser mismatch or a short frame, so this list may contain null
                                // entries.
                                analyItem.SpReplyItemList.Add(spReply);
                                // IndexNext only advances past frames that pass the check. An
                                // incomplete frame at the tail is kept for the next call, so its
                                // bytes can be joined by later data.
                                IndexNext = IndexLenend + 1;
                            }
                        }
                        else
                        {//数据不完整
                            // A later head is still tried even when this one is incomplete, but
                            // IndexNext does not move, so the incomplete bytes stay in the buffer.
                            continue;
                        }
                    }
                    else//数据不完整
                        continue;
                }
                //如果报文第一个查询到的HEAD就是同属的也无影响！！且仅处理一次
                if (HeadIndex.Count > 0)
                {
                    // Everything before the end of the last frame that passed the check is
                    // dropped, including bytes that failed the check before it. When no frame
                    // passed, IndexNext is 0 and nothing is removed.
                    ReceiveArray.RemoveRange(0, IndexNext);
                    // The caller's own list is trimmed in place, so the caller can append new
                    // bytes to it and call again.
                    analyItem.RecArray = ReceiveArray;
                }
            }
            return analyItem;
        }

        /// <summary>
        /// A null spReply throws NullReferenceException here, and AnalyseItemReply's list can hold
        /// null entries. Null Data, or Data whose length is not a multiple of 16, gives an empty
        /// list rather than an error.
        /// </summary>
        public static System.Collections.Generic.List<TidInfo> AnalyData(SpReply spReply)
        {
            //data按16 Byte分开
            //0-tid 4byte
            //4-电量 1byte
            //5-次数 3byte
            //8-cmd 1byte
            //9-index索引值 2byte
            //11-answer类型 1byte
            //12-答案 3byte
            //15-信号强度 1byte
            System.Collections.Generic.List<TidInfo> tidlist = new System.Collections.Generic.List<TidInfo>();
            TidInfo tidInfo = null;
            byte[] data = spReply.Data;
            if (data != null && data.Length % 16==0)
            {
                // Each record starts at i × 16, so 32 bytes of Data give two records, at offsets 0
                // and 16.
                for (int i = 0; i < data.Length / 16; i++)
                {
                    tidInfo = new TidInfo();
                    tidInfo.Tid = data.Skip(i * 16).Take(4).ToArray();
                    // Multi-byte fields are stored in reverse, so record bytes 01 02 03 04 give
                    // Tid {04, 03, 02, 01}. Reversing the one-byte AnswerType has no effect.
                    Array.Reverse(tidInfo.Tid);
                    tidInfo.Bat = data[i * 16 + 4];
                    tidInfo.Times = data.Skip(i * 16 + 5).Take(3).ToArray();
                    Array.Reverse(tidInfo.Times);
                    tidInfo.Cmd = data[i * 16 + 8];
                    tidInfo.Index = data.Skip(i * 16 + 9).Take(2).ToArray();
                    Array.Reverse(tidInfo.Index);
                    tidInfo.AnswerType = data.Skip(i * 16 +11).Take(1).ToArray();
                    Array.Reverse(tidInfo.AnswerType);
                    tidInfo.Answer = data.Skip(i * 16 +12).Take(3).ToArray();
                    Array.Reverse(tidInfo.Answer);
                    tidInfo.Rssi = data[i * 16 + 15];
                    tidlist.Add(tidInfo);

                }
            }
            return tidlist;
        }
        
    }

    /// <summary>
    /// RecArray is the receive buffer left after parsing, which may start with an incomplete frame.
    /// SpReplyItemList has one entry for each frame that passed the check, possibly null.
    /// </summary>
    public class AnalyItem
    {
        public ArrayList RecArray { get; set; }

        public System.Collections.Generic.List<SpReply> SpReplyItemList { set; get; }
    }

    /// <summary>
    /// One type serves every reply. Each parser fills only the fields its command carries, and the
    /// rest keep their defaults of 0 or null.
    /// </summary>
    public  class SpReply
    {
        public byte Head { get; set; }

        public byte Addr { get; set; }

        public byte Len { get; set; }

        public byte Cmd { get; set; }

        public byte Status { get; set; }

        public byte Mode { get; set; }

        public byte AnswerType { get; set; }

        public byte Reserved { get; set; }

        public byte[] Para { get; set; }

        public byte Check { get; set; }

        public byte Count { get; set; }

        public byte[] Data { get; set; }

        public byte[] Time { get; set; }

        public byte[] Index { get; set; }

        public byte[] Info { get; set; }

        public byte Type { get; set; }

        public byte[] Num { get; set; }

        public byte Fix { get; set; }

        public byte[] Tid { get; set; }
    }

    /// <summary>
    /// One 16-byte record from a card-query reply, with multi-byte fields in reverse of their order
    /// in the record.
    /// </summary>
    public class TidInfo
    {
        public byte[] Tid { get; set; }

        public byte Bat { get; set; }

        public byte[] Times { get; set; }

        public byte[] Index { get; set; }

        public byte Cmd { get; set; }

        public byte[] KeyIndex { get; set; }

        public byte[] AnswerType { get; set; }

        public byte[] Answer { get; set; }

        public byte Rssi { get; set; }
    }
}
