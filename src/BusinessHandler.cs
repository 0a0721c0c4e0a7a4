/*
 * Turns reply frames from the card reader's serial port into text messages for TCP clients.
 * Instance_ReceiveEvent, or its twin Instance_ReceiveEvent_2, appends the received bytes to the
 * shared static ReceiveArray. It then lets SpCmdReplyHandler.AnalyseItemReply split the buffer
 * into SpReply items and dispatches each one by command code. MainEnter handles card-query
 * replies: it builds a ZenroVexProtocol via ZenrovexHandler, formats one line per card with
 * ZenrovexToString and broadcasts each line through ProcessRecever.Send. MainEnter_2 hands the
 * same replies to Teach.Send2NlCmd05_2 instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NLog;
namespace TeachMidDll
{
    public class BusinessHandler
    {
        Logger m_log = NLog.LogManager.GetLogger("A001");

        /// <summary>
        /// 服务器端回复消息事件
        /// </summary>
        public static event Action<CardsProtocol> ActionResponse;
        /// <summary>
        /// Holds serial bytes across receive events. After each parse it is replaced by the
        /// RecArray the parser returns, so a frame split over several events can be completed on a
        /// later call. It is static and shared by both receive handlers.
        /// </summary>
        public static ArrayList ReceiveArray = new ArrayList();
        /// <summary>
        /// 当读卡器主动上传刷卡数据时，会触发该事件
        /// </summary>
        public static void Instance_ReceiveEvent(object sender, ReceiveFromComEventArgs e)
        {
            // An empty chunk gives nothing to parse, so the handler returns before touching the
            // buffer.
            if (e.RecStrByte.Length == 0)
                return;
            ReceiveArray.AddRange(e.RecStrByte);

            AnalyItem analyItemresult = SpCmdReplyHandler.AnalyseItemReply(ReceiveArray);
            // The buffer is replaced with what AnalyseItemReply hands back rather than being
            // cleared.
            ReceiveArray = analyItemresult.RecArray;
            for (int i = 0; i < analyItemresult.SpReplyItemList.Count; i++)
            {
                SpReply spReply = analyItemresult.SpReplyItemList[i];
                // Null entries in the reply list are skipped.
                if (spReply == null) continue;
                switch (spReply.Cmd)
                {
                    // A card-query reply sets Parameters.IsOpenPort and starts the card-to-text
                    // flow in MainEnter.
                    case (byte)CmdEnum.QueryCardsRep:
                        Parameters.IsOpenPort = true;
                        MainEnter(spReply);
                        break;
                    case (byte)CmdEnum.QueryDeviceCurrentTimeRep:
                        Parameters.IsOpenPort = true;
                        break;
                    case (byte)CmdEnum.AddSingleInnerCardRep:
                    // These codes, the two literal ones included, are recognised but need no
                    // action.
                    case 0xB4:
                    case (byte)CmdEnum.ClearAllCardsRep:
                    case 0xB6:
                    case (byte)CmdEnum.SetWorkModeRep:
                    case (byte)CmdEnum.SetDeviceNewAddrRep:
                    case (byte)CmdEnum.QueryDeviceStatusRep:
                        break;
                    case (byte)CmdEnum.SetDeviceTimesRep:
                        Parameters.IsOpenPort = true;
                        break;
                    // An auto-configure reply sends the current time of day to address 0xFF
                    // through SpCmdHandler.SetDeviceTime, which writes to the serial port from
                    // inside this receive handler.
                    case (byte)CmdEnum.AutoGetConfigureRep:
                        Parameters.IsOpenPort = true;
                        SpCmdHandler.SetDeviceTime(0xFF);
                        Parameters.IsOpenPort = true;
                        break;
                    default:
                        break;
                }
            }


        }

        //教学通

        /// <summary>
        /// 当读卡器主动上传刷卡数据时，会触发该事件
        /// </summary>
        public static void Instance_ReceiveEvent_2(object sender, ReceiveFromComEventArgs e)
        {

            // Parsing and dispatch match Instance_ReceiveEvent on the same shared ReceiveArray;
            // only the card-query branch differs, calling MainEnter_2.
            if (e.RecStrByte.Length == 0)
                return;
            ReceiveArray.AddRange(e.RecStrByte);

            AnalyItem analyItemresult = SpCmdReplyHandler.AnalyseItemReply(ReceiveArray);
            ReceiveArray = analyItemresult.RecArray;
            for (int i = 0; i < analyItemresult.SpReplyItemList.Count; i++)
            {
                SpReply spReply = analyItemresult.SpReplyItemList[i];
                if (spReply == null) continue;
                switch (spReply.Cmd)
                {
                    case (byte)CmdEnum.QueryCardsRep:
                        Parameters.IsOpenPort = true;
                        MainEnter_2(spReply);
                        break;
                    case (byte)CmdEnum.QueryDeviceCurrentTimeRep:
                        Parameters.IsOpenPort = true;
                        break;
                    case (byte)CmdEnum.AddSingleInnerCardRep:
                    case 0xB4:
                    case (byte)CmdEnum.ClearAllCardsRep:
                    case 0xB6:
                    case (byte)CmdEnum.SetWorkModeRep:
                    case (byte)CmdEnum.SetDeviceNewAddrRep:
                    case (byte)CmdEnum.QueryDeviceStatusRep:
                        break;
                    case (byte)CmdEnum.SetDeviceTimesRep:
                        Parameters.IsOpenPort = true;
                        break;
                    case (byte)CmdEnum.AutoGetConfigureRep:
                        Parameters.IsOpenPort = true;
                        SpCmdHandler.SetDeviceTime(0xFF);
                        Parameters.IsOpenPort = true;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 进入主流程
        /// </summary>
        /// <param name="spReply"></param>
        public static void MainEnter(SpReply spReply)
        {
            // Only QueryCardsRep is acted on; any other command falls to default and is ignored.
            switch (spReply.Cmd)
            {
                case (byte)CmdEnum.QueryCardsRep:

                    try
                    {
                        // Send2NlCmd05 returns null when it fails. The ListCard access that
                        // follows then throws and, like any other error in this block, is only
                        // written to the log.
                        ZenroVexProtocol result = ZenrovexHandler.Send2NlCmd05(spReply);
                        if (result.ListCard != null && result.ListCard.Count > 0)
                        {
                            var itemlist = ZenrovexToString(result);
                            for (int i = 0; i < itemlist.Count; i++)
                            {
                                // Strings of 19 characters or fewer are not sent.
                                if (itemlist[i].Length > 19)
                                {
                                    ProcessRecever.Send(itemlist[i]);
                                    // Pauses SleepSend milliseconds (15 by default) after each
                                    // message. A non-numeric setting makes Convert.ToInt32 throw
                                    // after the first send, and the catch logs it, so the rest of
                                    // this reply's lines are not sent.
                                    System.Threading.Thread.Sleep(Convert.ToInt32(Parameters.SleepSend));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.WriteLog(ex.Message);
                    }

                    break;

                default:
                    break;
            }
        }
        //教学通
        /// <summary>
        /// 进入主流程
        /// </summary>
        /// <param name="spReply"></param>
        public static void MainEnter_2(SpReply spReply)
        {
            switch (spReply.Cmd)
            {
                case (byte)CmdEnum.QueryCardsRep:

                    try
                    {
                        // The whole reply is handed to Teach.Send2NlCmd05_2; exceptions are logged
                        // and not rethrown.
                        Teach.Send2NlCmd05_2(spReply);
                    }
                    catch (Exception ex)
                    {
                        Common.WriteLog(ex.Message);
                    }

                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// 转换成字符串
        /// </summary>
        /// <returns></returns>
        public static List<string> ZenrovexToString(ZenroVexProtocol result)
        {
            // Returns null, not an empty list, when ListCard is null.
            if (result.ListCard == null)
            {
                return null;
            }

            List<string> returnMsg = new List<string>(result.ListCard.Count);
            for (int i = 0; i < result.ListCard.Count; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(result.Head);
                // Order numbers run from 0000 to 9989. When the shared counter reaches 9990 it is
                // reset to 0 before use and incremented after, so every card line gets the next
                // number, even within one reply.
                if (Parameters.GlobalOrderNum == 9990)
                {
                    Parameters.GlobalOrderNum = 0;
                }
                // OrderNum is written back into the shared result on each pass, so after the loop
                // it holds the last card's number.
                result.OrderNum = Parameters.GlobalOrderNum.ToString().PadLeft(4, '0');
                System.Threading.Interlocked.Increment(ref Parameters.GlobalOrderNum);
                sb.Append(result.OrderNum);
                sb.Append(result.Vsn);
                sb.Append(result.ReceverId);
                string number = string.Empty;
                // A type "01" line is Head + OrderNum + Vsn + ReceverId + "0023" + CmdNum + id(10)
                // + answernum(3) + answerresult(8). With Vsn "1" that is 3+4+1+18+4+2+21 = 53
                // characters before the CRC. An answerresult that was never set adds nothing,
                // since string concatenation treats null as empty.
                if (result.ListCard[i].cardtype == "01")
                {
                    sb.Append("0023");
                    sb.Append(result.CmdNum);
                    number = result.ListCard[i].id + result.ListCard[i].answernum + result.ListCard[i].answerresult;
                    sb.Append(number);
                }
                else if (result.ListCard[i].cardtype == "10" && Parameters.IsRunTeach.Trim() == "1")
                {
                    sb.Append("0023");
                    // The key value is offset by 30 and padded to two digits, e.g. keyvalue "5"
                    // gives "35".
                    sb.Append((Convert.ToInt32(result.ListCard[i].keyvalue) + 30).ToString().PadLeft(2, '0'));
                    sb.Append(result.ListCard[i].id);
                    // cardcmd comes from six bits (0–63), so it fits a byte and is written as two
                    // decimal digits, followed by nine zeros.
                    sb.Append(Convert.ToByte(result.ListCard[i].cardcmd).ToString().PadLeft(2, '0'));
                    sb.Append("".PadLeft(9, '0'));
                }
                else
                {
                    // A card of any other type is skipped; the cards after it are still sent.
                    continue;
                }

                //-------------CRC校验码计算
                byte[] crc16Array = Encoding.ASCII.GetBytes(sb.ToString());
                // The CRC covers the ASCII bytes of everything built so far and is appended as
                // four uppercase hex digits, e.g. 0x1B3 becomes "01B3".
                result.Crc = Convert.ToString(Crc16.CRC16(crc16Array, crc16Array.Length), 16).ToUpper().PadLeft(4, '0');
                //-------------CRC校验码计算
                sb.Append(result.Crc);
                returnMsg.Add(sb.ToString());
            }
            return returnMsg;
        }
    }
}
