/*
 * Keeps process-wide settings and state in static fields. String settings are read once from
 * appSettings when the class is first used, falling back to the given default, and callers convert
 * them as needed. IsOpenPort, CurrentState and GlobalOrderNum are mutable state written by the
 * reply and command handlers.
 */
using System;
using System.Configuration;
using System.Collections.Generic;


namespace TeachMidDll
{
    public static class Parameters
    {
        /// <summary>
        /// Message order counter used by ZenrovexToString; it wraps at 9990.
        /// </summary>
        public static int GlobalOrderNum = 0;

        /// <summary>
        /// 平台协议的版本号
        /// </summary>
        public static string ZenroVexVsn = GetConfig("ZenroVexVsn", "1");
        /// <summary>
        /// 打开串口次数时间
        /// </summary>
        public static string OpenComTime = GetConfig("OpenComTime", "300");

        /// <summary>
        /// 是否启用内置卡
        /// </summary>
        public static string IsRun = GetConfig("IsRun", "0");

        /// <summary>
        /// 教学通新增加的配置
        /// </summary>
        public static string RecBuffer= GetConfig("RecBuffer", "2048");

        /// <summary>
        /// 每条报文发送后休息时间
        /// </summary>
        public static string SleepSend = GetConfig("SleepSend", "15");

        /// <summary>
        /// 是否发送教师卡数据
        /// </summary>
        public static string IsRunTeach = GetConfig("IsRunTeach", "1");

        /// <summary>
        /// 是否打开串口
        /// </summary>
        public static bool IsOpenPort = true;

        /// <summary>
        /// 教学通消息头前方位
        /// </summary>
        public static byte ComSendHead = 0x0b;
        
        
        /// <summary>
        /// 命令状态
        /// </summary>
        public static byte CurrentState = 0x00;
        /// <summary>
        /// 指令集
        /// </summary>
        public static Dictionary<byte, byte> CmdCollections = GetCmds();

        /// <summary>
        /// Returns the trimmed value, or the default only when the key is absent. A key present
        /// with an empty value yields an empty string, which numeric conversions such as
        /// Convert.ToInt32 reject.
        /// </summary>
        public static string GetConfig(string key, string defaultvalue)
        {
            if (ConfigurationManager.AppSettings[key] == null)
                return defaultvalue;
            return ConfigurationManager.AppSettings[key].Trim();
        }

        public static Dictionary<byte, byte> GetCmds()
        {

            // Maps each of nine request command codes to the code of its expected reply. The
            // initializer throws if two entries share a key, and since it runs during static
            // initialization, that would fail the first use of any Parameters member.
            return new Dictionary<byte, byte> { 
                                                    { (byte)CmdEnum.QueryDeviceStatus, (byte)CmdEnum.QueryDeviceStatusRep }, //查询状态

                                                    { (byte)CmdEnum.SetWorkMode, (byte)CmdEnum.SetWorkModeRep }, //配置工作模式


                                                    { (byte)CmdEnum.SetDeviceNewAddr, (byte)CmdEnum.SetDeviceNewAddrRep },

                                                    { (byte)CmdEnum.QueryCards, (byte)CmdEnum.QueryCardsRep },//查询刷卡数据
                                                    { (byte)CmdEnum.QueryDeviceCurrentTime, (byte)CmdEnum.QueryDeviceCurrentTimeRep },
                                                    { (byte)CmdEnum.SetDeviceTimes, (byte)CmdEnum.SetDeviceTimesRep },//设备校时
                                                    { (byte)CmdEnum.QueryInnerCards, (byte)CmdEnum.QueryInnerCardsRep },
                                                    { (byte)CmdEnum.AddSingleInnerCard, (byte)CmdEnum.AddSingleInnerCardRep },
                                                    { (byte)CmdEnum.ClearAllCards, (byte)CmdEnum.ClearAllCardsRep },
                                                
                                                };
        }


    }
}
