/*
 * Decodes a card-query reply into a ZenroVexProtocol for the platform's text format. Send2NlCmd05
 * gets the per-card TidInfo list from SpCmdReplyHandler.AnalyData and reads each field as a string
 * of binary digits. It fills one CardsProtocol per card with its type and its id and answer or key
 * fields. BusinessHandler.ZenrovexToString then turns each card into a message line.
 */
using System;
using System.Collections.Generic;

namespace TeachMidDll
{
    class ZenrovexHandler
    {
        /// <summary>
        /// 卡类型-卡标识-有效标志-加密序列-加密字符
        ///   FF01 00000170  100 1B33 
        /// </summary>
        public static ZenroVexProtocol Send2NlCmd05(SpReply spReply)
        {
            ZenroVexProtocol returnMessage = null;
            try
            {
                returnMessage = new ZenroVexProtocol();
                returnMessage.Head = "RTE";
                returnMessage.Vsn = Parameters.ZenroVexVsn;
                // The reader address in decimal text, padded on the right with spaces to 18
                // characters.
                returnMessage.ReceverId = spReply.Addr.ToString().PadRight(18, ' ');
                List<CardsProtocol> templist = new List<CardsProtocol>();
                List<TidInfo> cardinfo = SpCmdReplyHandler.AnalyData(spReply);
                for (int i = 0; i < cardinfo.Count; i++)
                {
                    if (cardinfo[i] != null)
                    {
                        CardsProtocol item = new CardsProtocol();
                        string firstBin = Common.ByteToBin(cardinfo[i].Cmd);
                        string keyindexbin = Common.BytesToBin(cardinfo[i].Index);
                        string answer = Common.BytesToBin(cardinfo[i].Answer);                      
                        // The top two bits of Cmd choose the card type. For example, Cmd 0x85 is
                        // "10000101", type "10", and its low six bits "000101" give cardcmd "5".
                        switch (firstBin.Substring(0, 2))
                        {
                            case "00"://平板
                            case "01"://平板
                                item.cardtype = "01";
                                // The type "01" id is the Tid value mod 50, zero-padded to 8 and
                                // then space-padded to 10. Tid {0x00,0x00,0x01,0x70} = 368, which
                                // gives 18 and then "00000018" plus two spaces.
                                item.id = (Convert.ToInt64(Common.BytesToBin(cardinfo[i].Tid), 2) % 50).ToString().PadLeft(8, '0').PadRight(10, ' ');
                                //[答案]发送给平台的是答错次数，不是序列加密码         
                                item.answernum = Convert.ToInt64(keyindexbin.Substring(5), 2).ToString().PadLeft(3, '0');
                                break;
                            case "10"://教师卡
                                item.cardtype = "10";
                                // The type "10" id is the full Tid value in decimal, space-padded
                                // on the left to 10 characters.
                                item.id = Convert.ToInt64(Common.BytesToBin(cardinfo[i].Tid), 2).ToString().PadLeft(10, ' ');
                                item.cardcmd = Convert.ToInt32(firstBin.Substring(2, 6), 2).ToString();
                                // Like answernum, this keeps the bits of Index after the first
                                // five; a one-byte Index 0x0D ("00001101") leaves "101", which is
                                // 5.
                                item.keyvalue = Convert.ToInt32(keyindexbin.Substring(5), 2).ToString();//按键高三位为00
                                break;
                            // Cards with top bits "11" get no cardtype here but are still added;
                            // ZenrovexToString skips any card whose type is neither "01" nor "10".
                            case "11"://IC卡
                                break;
                            default:
                                break;
                        }

                        if (item.cardtype == "01")
                        {
                            // Answer is read only for type "01" cards. A progress response (top
                            // bits "01") needs at least two bytes, since bits up to index 15 are
                            // read; otherwise the exception reaches the catch and the method
                            // returns null.
                            switch (answer.Substring(0, 2))
                            {
                                case "10"://答案
                                case "11"://答案
                                    break;
                                case "01"://返回进度响应
                                    // answerresult is the position of the lowest set bit among the
                                    // last six, scanning from index 15 down to 10. Answer
                                    // {0x40,0x04} has index 13 set, giving "00000003". If none is
                                    // set, or the top bits are "10" or "11", answerresult stays
                                    // unassigned.
                                    if (answer.Substring(15, 1) == "1")
                                    {
                                        item.answerresult = "1".PadLeft(8, '0');
                                    }
                                    else if(answer.Substring(14, 1)=="1")
                                    {
                                        item.answerresult = "2".PadLeft(8, '0');
                                    }
                                    else if (answer.Substring(13, 1) == "1")
                                    {
                                        item.answerresult = "3".PadLeft(8, '0');
                                    }
                                    else if (answer.Substring(12, 1) == "1")
                                    {
                                        item.answerresult = "4".PadLeft(8, '0');
                                    }
                                    else if(answer.Substring(11, 1)=="1")
                                    {
                                        item.answerresult = "5".PadLeft(8, '0');
                                    }
                                    else if (answer.Substring(10, 1) == "1")
                                    {
                                        item.answerresult = "6".PadLeft(8, '0');
                                    }
                                    break;
                                default:  
                                    break;
                            }
                        }                     
                        templist.Add(item);
                    }
                }
                // Assumes 21 characters per card plus 2, e.g. 3 cards give "0065". This value is
                // not used by ZenrovexToString, which always writes "0023".
                returnMessage.ContentLength = (templist.Count * 21 + 2).ToString().PadLeft(4, '0');
                returnMessage.CmdNum = "01";//字母模式
                returnMessage.ListCard = templist;
            }
            catch (Exception ex)
            {
                // Any failure is logged and yields null rather than a partial result.
                Common.WriteLog(ex.Message);
                return null;
            }
            return returnMessage;
        }
    }
    
}
