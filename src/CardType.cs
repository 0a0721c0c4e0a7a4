namespace TeachMidDll
{
    /// <summary>
    /// Card type values.
    /// </summary>
    public enum CardType : byte
    {
        StudentCard = 0x00,//学生卡
        TeacherCard = 0x01,//教师卡
        AdministratorCard = 0x02//管理员
    }

    /// <summary>
    /// Key codes 0x00..0x0f for the named keys.
    /// </summary>
    public enum CardKeyValue : int
    {
        Nullkey_Null = 0x00,
        Key_Power = 0x01,//电源
        Key_Light = 0x02,//照明
        Key_Up = 0x03,//上
        Key_Start = 0x04,//开始
        Key_Ok = 0x05,//确认
        Key_Stop = 0x06,//结束
        Key_Down = 0x07,//下
        Key_Play = 0x08,//回放
        Key_Result = 0x09,//结果
        Key_Report = 0x0a,//上报
        Key_Config1 = 0x0b,//设置1
        Key_Config2 = 0x0c,//设置2
        Key_Mode = 0x0d,//模式键
        Key_F1 = 0x0e,//功能键F1
        Key_F2 = 0x0f//功能键F2
    }
}
