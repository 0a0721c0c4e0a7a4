using System;
using System.IO.Ports;
using NLog;
using System.Collections.Concurrent;

namespace TeachMidDll
{
    /// <summary>
    /// 命令字，参考现有分机端的命令处理   初中高
    /// </summary>
    public enum CmdEnum : byte
    {
        /// <summary>
        /// 查询设备状态  uart_handler.c
        /// </summary>
        QueryDeviceStatus = 0x9C,//原来定义为10  9C十进制为156
        /// <summary>
        /// 查询设备状态 返回 
        /// </summary>
        QueryDeviceStatusRep = 0xC9, //201      
        /// <summary>
        /// 获得指定数量卡账号
        /// </summary>
        QueryCards = 0x1A, //服务器端未定义 按字母表顺序添加为26
        /// <summary>
        /// 查询卡号返回
        /// </summary>
        QueryCardsRep = 0xA1, //161
        /// <summary>
        /// 设置终端的设备号
        /// </summary>
        SetDeviceNewAddr = 0x8B,//139  在服务器端定义错误  EMSdefine.h定义的139错误为CommandSrvOk指令的取值        
        /// <summary>
        /// 设置终端的设备号 返回
        /// </summary>
        SetDeviceNewAddrRep = 0xB8,//184
        /// <summary>
        /// 设置刷卡逗留时间
        /// </summary>
        SetDeviceTimes  = 0x2B,//43
        /// <summary>
        /// Reply to SetDeviceTimes. Each reply code here is its request code with the two hex
        /// digits swapped, so 0x2B becomes 0xB2. A new command pair should keep that pattern and
        /// must not reuse a byte already in this enum, or two names would share one value.
        /// </summary>
        SetDeviceTimesRep = 0xB2,//178  服务器端未定义
        /// <summary>
        /// 查询终端当前时间
        /// </summary>
        QueryDeviceCurrentTime = 0x2A,//42 在服务器端定义为cmd数组下标
        /// <summary>
        /// Reply to QueryDeviceCurrentTime, with 0x2A swapped to 0xA2.
        /// </summary>
        QueryDeviceCurrentTimeRep = 0xA2,//162  EMSdefine.h中未定义
        /// <summary>
        /// 在服务器端查询终端上的现有卡表  
        /// </summary>
        QueryInnerCards = 0x3A,//58
        /// <summary>
        /// 在服务器端查询终端上的现有卡表  返回
        /// </summary>
        QueryInnerCardsRep = 0xA3,//163
        /// <summary>
        /// 在服务器端添加单张新卡  终端功能也有
        /// </summary>
        AddSingleInnerCard = 0x3B,//59
        /// <summary>
        /// Reply to AddSingleInnerCard, with 0x3B swapped to 0xB3.
        /// </summary>
        AddSingleInnerCardRep = 0xB3,  //179
        /// <summary>
        /// 在服务器端请求清空终端上现有的所有卡表  终端功能也有
        /// </summary>
        ClearAllCards = 0x5B,//91
        /// <summary>
        /// Reply to ClearAllCards, with 0x5B swapped to 0xB5.
        /// </summary>
        ClearAllCardsRep = 0xB5,//181
        /// <summary>
        /// 设置终端的工作模式   未在终端发现相关功能
        /// </summary>
        SetWorkMode = 0x7B,//123
        /// <summary>
        /// Reply to SetWorkMode, with 0x7B swapped to 0xB7.
        /// </summary>
        SetWorkModeRep = 0xB7,//183
        /// <summary>
        /// 终端自动上传设备配置表内容
        /// </summary>
        AutoGetConfigureRep = 0xF5,//245
    }

    /// <summary>
    /// 处理来自服务器的数据
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ReceiveEventHandler(Object sender, ReceiveEventArgs e);
    /// <summary>
    /// 处理来自COM串口的数据
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ReceiveFromComEventHandler(Object sender, ReceiveFromComEventArgs e);
    /// <summary>
    /// 处理发送到COM串口的数据
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void SendToComEventHandler(Object sender, SendToComEventArgs e);
}
