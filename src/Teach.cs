/*
 * Opens the serial link to the devices, polls them for card data and collects the decoded answers.
 * openCOM tries each port in turn: OpenComMethod opens it and starts the polling thread once, a
 * broadcast time setting is sent, and the port is kept only if Parameters.IsOpenPort is true after
 * a wait. The polling thread sends QueryCards to address 0xff in a loop, paused while BoolStopRun
 * is set by close or closeCOM. Send2NlCmd05_2 decodes a reply's records into CardsProtocol entries
 * in the static list liscard. getlist drains that list into a text array, keeping the newest
 * answer per card; both lock liscard.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Globalization;

namespace TeachMidDll
{
    public class Teach
    {
        //串口操作
        #region 串口操作

        static Thread th = null;

        //解析的输出数据
        static List<CardsProtocol> liscard = new List<CardsProtocol>();//标签数据

        /// <summary>
        /// Written by OpenComMethod, close and closeCOM, and read by the polling thread on every
        /// pass of its loop.
        /// </summary>
        static Boolean BoolStopRun = false;//是否发送命令控制
        /// <summary>
        /// The polling thread is created at most once per process. Closing does not reset this
        /// flag, so a later open reuses the same thread by clearing BoolStopRun.
        /// </summary>
        static Boolean BoolFirst = true;//是否已经存在发送命令线程

        /// <summary>
        /// 打开串口
        /// </summary>
        public static bool openCOM()
        {
            try
            {
                // Cleared before trying ports so that the test after the wait reflects only
                // replies to this attempt.
                Parameters.IsOpenPort = false;
                List<string> openList = new List<string>();
                int count = SerialPort.GetPortNames().Count();
                for (int i = 0; i < count; i++)
                {
                    openList.Add(SerialPort.GetPortNames()[i]);
                }

                for (int i = 0; i < openList.Count; i++)
                {
                    var portname = openList[i];
                    if (portname != null)
                    {
                        //检测并开启串口检查成功；若不成功告知客户端，若多串口需hold状态
                        bool success = OpenComMethod(portname);
                        if (success)
                        {
                            //广播设置时间   无返回值
                            SpCmdHandler.SetDeviceTime(255);
                            //等待所有设备设置成功
                            Thread.Sleep(Convert.ToInt32(Parameters.OpenComTime));
                            if (Parameters.IsOpenPort)
                            {
                                return true;
                            }
                            else//无设备则关闭串口
                            {
                                // close sets BoolStopRun and sleeps 500 ms. The next port's
                                // OpenComMethod clears BoolStopRun again, and polling resumes
                                // there.
                                close(portname);
                                Thread.Sleep(10);
                            }

                        }
                    }
                    if (Parameters.IsOpenPort)
                    {
                        return true;
                    }
                }
                // No port left IsOpenPort true; any port that opened has been closed again.
                return false;
            }
            catch (Exception ex)
            {
                Common.WriteLog("串口开启失败；\r\n" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 打开串口，开启定时任务
        /// </summary>
        /// <param name="portname"></param>
        /// <returns></returns>
        private static bool OpenComMethod(string portname)
        {
            try
            {
                BoolStopRun = false;//暂停循环发送命令false
                //串口参数
                int baudrate = 19200;

                SerialPortHandler.Instance.init(portname, baudrate);
                //避免事件重复添加，先移除再添加
                SerialPortHandler.Instance.ReceiveFromComEvent -= BusinessHandler.Instance_ReceiveEvent_2;
                SerialPortHandler.Instance.ReceiveFromComEvent += BusinessHandler.Instance_ReceiveEvent_2;
                bool bl = SerialPortHandler.Instance.Open();//打开读取串口
                if (!bl)
                {
                    return false;//打开串口不成功；
                }
                //没定义开新的
                if (BoolFirst)
                {
                    BoolFirst = false;
                    th = new Thread(AutoSendCmd);
                    th.IsBackground = true;
                    // The argument 50 is the sleep in milliseconds at the top of each loop. With
                    // the 200 ms sleep after each query, a query goes out about every 250 ms. As a
                    // background thread it does not keep the process alive.
                    th.Start(50);

                }
                Common.WriteLog("串口" + portname + "开启成功；");
                return bl;
            }
            catch (Exception ex)
            {
                Common.WriteLog("串口" + portname + "开启失败；\r\n" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// 关闭串口（仅当前串口）
        /// </summary>
        private static bool close(string comPort)
        {
            try
            {
                BoolStopRun = true;
                // Waits longer than one 50 + 200 ms polling cycle, so a query begun before the
                // flag was set has time to finish before the port closes.
                Thread.Sleep(500);
                SerialPortHandler.Instance.Close();
                Common.WriteLog("串口" + comPort + "关闭成功；");
            }
            catch (Exception ex)
            {
                Common.WriteLog("串口" + comPort + "关闭失败；\r\n" + ex.Message);
                return false;

            }
            return true;
        }
        /// <summary>
        /// 关闭串口及所有串口任务
        /// </summary>
        public static bool closeCOM()
        {
            try
            {
                BoolStopRun = true;
                Thread.Sleep(500);
                // Like close, this only pauses the polling thread; the thread itself keeps
                // looping.
                SerialPortHandler.Instance.Close();
                Common.WriteLog("串口关闭成功；");
            }
            catch (Exception ex)
            {
                Common.WriteLog("串口关闭失败；\r\n" + ex.Message);
                return false;

            }
            return true;
        }

        /// <summary>
        /// 每隔50ms发送查询
        /// </summary>
        /// <param name="obj"></param>
        private static void AutoSendCmd(object obj)
        {
            // The start argument must be a boxed int, or this cast throws on the new thread.
            int i = (int)obj;
            while (true)
            {
                Thread.Sleep(i);
                if (BoolStopRun)
                {
                    // While paused the loop only sleeps, 50 + 10 ms a pass, and sends nothing.
                    Thread.Sleep(10);
                    continue;
                }
                try
                {
                    SpCmdHandler.QueryCards(0xff);
                    Thread.Sleep(200);
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop goes on, so a failed send does not end
                    // polling.
                    Common.WriteLog("[AutoSendCmd Error]:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 根据串口协议返回数据处理
        /// 每16字节：4字节标签ID + 1字节电量 + 3字节应答次数 + 1字节cmd + 2字节应答索引 + 1字节应答类型 + 3字节应答内容 + 1字节信号强度（RSSI）
        /// </summary>
        /// <param name="spReply"></param>
        public static void Send2NlCmd05_2(SpReply spReply)
        {
            lock (liscard)//线程锁，防止异步添加时报错
            {
                try
                {
                    //CardsProtocol翻译
                    List<TidInfo> spls = SpCmdReplyHandler.AnalyData(spReply);
                    for(int i=0;i<spls.Count;i++)
                    {
                        if (spls[i] != null)
                        {
                            CardsProtocol cardPro = new CardsProtocol();

                            // cmd is handled as 8 binary digits. The first two choose the card
                            // type, and for type "10" the other six become cardcmd, so 10000101
                            // gives cardcmd 5.
                            string cmd=Common.ByteToBin(spls[i].Cmd);
                            string AnswerType = Common.BytesToBin(spls[i].AnswerType);
                            string Answer = Common.BytesToBin(spls[i].Answer);

                            switch (cmd.Substring(0, 2))
                            {
                                case "00":
                                case "01":
                                    cardPro.cardtype = "01";
                                    // The binary digits of Tid are read as one base-2 number and
                                    // written in decimal, zero-padded to 10 characters. Any 4-byte
                                    // value fits, since 4294967295 has 10 digits.
                                    cardPro.id = Convert.ToInt64(Common.BytesToBin(spls[i].Tid), 2).ToString().PadLeft(10, '0');
                                    break;
                                case "10":
                                    cardPro.cardtype = "10";
                                    cardPro.id = Convert.ToInt64(Common.BytesToBin(spls[i].Tid), 2).ToString().PadLeft(10, ' ');
                                    cardPro.cardcmd = Convert.ToInt32(cmd.Substring(2, 6), 2).ToString();
                                    break;
                                default:
                                    break;
                            }
                            if (cardPro.cardtype == "01")
                            {
                                // The first four binary digits of AnswerType choose how Answer is
                                // read. Answer is taken as 24 digits, digit 23 being its lowest
                                // bit.
                                switch (AnswerType.Substring(0, 4))
                                {
                                    case "0001"://单选题判断题
                                        // Only the lowest two bits count: 01 gives "对", 10 gives
                                        // "错", and anything else gives "无效".
                                        if (Answer.Substring(22, 2) == "01")
                                        {
                                            cardPro.answerresult = "对";
                                        }
                                        else if (Answer.Substring(22, 2) == "10")
                                        {
                                            cardPro.answerresult = "错";
                                        }
                                        else
                                        {
                                            cardPro.answerresult = "无效";
                                        }
                                        break;
                                    case "0010"://多选题
                                        // Each of the low eight bits adds one letter, from bit 0
                                        // for A up to bit 7 for H. A low byte of 00000101 gives
                                        // "AC". If no bit is set, answerresult stays null and
                                        // getlist skips the card.
                                        if (Answer.Substring(23, 1) == "1")
                                        {
                                            cardPro.answerresult += "A";
                                        }
                                        if (Answer.Substring(22, 1) == "1")
                                        {
                                            cardPro.answerresult += "B";
                                        }
                                        if (Answer.Substring(21, 1) == "1")
                                        {
                                            cardPro.answerresult += "C";
                                        }
                                        if (Answer.Substring(20, 1) == "1")
                                        {
                                            cardPro.answerresult += "D";
                                        }
                                        if (Answer.Substring(19, 1) == "1")
                                        {
                                            cardPro.answerresult += "E";
                                        }
                                        if (Answer.Substring(18, 1) == "1")
                                        {
                                            cardPro.answerresult += "F";
                                        }
                                        if (Answer.Substring(17, 1) == "1")
                                        {
                                            cardPro.answerresult += "G";
                                        }
                                        if (Answer.Substring(16, 1) == "1")
                                        {
                                            cardPro.answerresult += "H";
                                        }
                                        break;
                                    case "0011":
                                        string num = "";
                                        // Answer is read as six 4-bit groups, high to low. A group
                                        // above 9 is skipped, so groups 1, 2, 3, F, F, F give
                                        // "123".
                                        num = Convert.ToInt64(Answer.Substring(0, 4), 2) <= 9 ? num + Convert.ToInt64(Answer.Substring(0, 4), 2).ToString() : num;
                                        num = Convert.ToInt64(Answer.Substring(4, 4), 2) <= 9 ? num + Convert.ToInt64(Answer.Substring(4, 4), 2).ToString() : num;
                                        num = Convert.ToInt64(Answer.Substring(8, 4), 2) <= 9 ? num + Convert.ToInt64(Answer.Substring(8, 4), 2).ToString() : num;
                                        num = Convert.ToInt64(Answer.Substring(12, 4), 2) <= 9 ? num + Convert.ToInt64(Answer.Substring(12, 4), 2).ToString() : num;
                                        num = Convert.ToInt64(Answer.Substring(16, 4), 2) <= 9 ? num + Convert.ToInt64(Answer.Substring(16, 4), 2).ToString() : num;
                                        num = Convert.ToInt64(Answer.Substring(20, 4), 2) <= 9 ? num + Convert.ToInt64(Answer.Substring(20, 4), 2).ToString() : num;
                                        // The low nibble of AnswerType is the number of digits
                                        // before the decimal point. For example, "123" with 0001
                                        // gives 1.23, and with 0000 gives 123. If the digit string
                                        // is empty or shorter than this count, the card gets no
                                        // answer, and the cards after it are still read.
                                        string AnswerData = AnswerType.Substring(4, 4);
                                        if (num.Length == 0 || num.Length < Convert.ToInt32(AnswerData, 2))
                                            break;
                                        switch (AnswerData)
                                        {
                                            case "0000"://整数、不存在小数点
                                                // At most six digits, so Int64 conversion cannot
                                                // overflow. Leading zeros are dropped, so "007"
                                                // becomes "7".
                                                cardPro.answerresult = Convert.ToInt64(num, 10).ToString();
                                                break;
                                            case "0001":
                                                // float.Parse reads the "." inserted here as the
                                                // decimal point whatever the current culture.
                                                cardPro.answerresult = float.Parse(num.Substring(0, 1) + "." + num.Substring(1, num.Length - 1), CultureInfo.InvariantCulture).ToString();
                                                break;
                                            case "0010":
                                                cardPro.answerresult = float.Parse(num.Substring(0, 2) + "." + num.Substring(2, num.Length - 2), CultureInfo.InvariantCulture).ToString();
                                                break;
                                            case "0011":
                                                cardPro.answerresult = float.Parse(num.Substring(0, 3) + "." + num.Substring(3, num.Length - 3), CultureInfo.InvariantCulture).ToString();
                                                break;
                                            case "0100":
                                                cardPro.answerresult = float.Parse(num.Substring(0, 4) + "." + num.Substring(4, num.Length - 4), CultureInfo.InvariantCulture).ToString();
                                                break;
                                            case "0101":
                                                cardPro.answerresult = float.Parse(num.Substring(0, 5) + "." + num.Substring(5, num.Length - 5), CultureInfo.InvariantCulture).ToString();
                                                break;
                                        }
                                        break;
                                }
                            }
                            // Stamped when the record is decoded; getlist uses it to keep only the
                            // newest answer for each card id.
                            cardPro.upTime = DateTime.Now;
                            liscard.Add(cardPro);
                        }
                    }

                }
                catch (Exception ex)
                {
                    // An exception stops the remaining records of this reply, but entries already
                    // added to liscard stay.
                    Common.WriteLog(ex.Message);
                }
            }
        }

        /// <summary>
        /// 返回答题器最新的答题数据，无数据时返回null
        /// </summary>
        /// <returns></returns>
        public static string getlist()
        {
            Boolean flag=false;
            StringBuilder sb = new StringBuilder();
            sb.Append('[');
            lock (liscard)//线程锁，防止异步添加时报错
            {
                //所有字段相同则表示相同
                List<CardsProtocol> cards = liscard.GroupBy(card => new { card.id, card.answernum, card.answerType, card.answernumSeq, card.answerresult, card.answerresultSeq,card.cardtype,card.keyvalue,card.cardcmd,card.upTime})
                    .Select(g => g.FirstOrDefault()).Distinct().ToList();
                foreach (var item in cards)
                {
                    if (item.cardtype == "01")
                    {
                        if (item.answerresult != null)
                        {
                            bool isExits = false;
                            // Skips item when another answer from the same id has a later upTime.
                            // If two answers share the latest upTime, both are written.
                            foreach (var citem in cards)
                            {
                                if (citem.cardtype == "01")
                                {
                                    if (citem.answerresult != null)
                                    {
                                        if (citem.id == item.id && citem.upTime > item.upTime)
                                        {
                                            isExits = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!isExits)
                            {
                                // Only '[' precedes the first object, so it gets no comma. After
                                // one object the builder is longer than 5, so each later object is
                                // preceded by a comma.
                                if(sb.Length>5)
                                {
                                    sb.Append(',');
                                }
                                // Keys and values are in single quotes, and upTime has
                                // milliseconds after a colon.
                                sb.AppendFormat("{{'cardID':'{0}','upTime':'{1}','001':'{2}'}}", item.id, item.upTime.ToString("yyyy-MM-dd HH:mm:ss:fff"), item.answerresult);
                                flag = true;
                            }
                        }
                    }
                }
                // All entries are cleared, including ones not written, such as progress-card
                // entries, so each record is returned at most once.
                liscard.Clear();
            }
            sb.Append(']');
            if (flag)
            {
                return sb.ToString();
            }
            // With nothing to report the caller gets null rather than "[]".
            return null;
        }
        #endregion

    }
}
