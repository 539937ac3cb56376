/*
 * Holds fixed byte sequences for device commands, one public static array per command, six, four
 * or three bytes long. The arrays are mutable and shared, so writing to an element changes that
 * sequence for every later reader. SCAN_QR_CODE's three bytes also match the start of
 * ONLINE_RESPONSE.
 */
namespace bravaZo
{
    /// <summary>
    /// No access modifier, so the class is internal and only code in this assembly can read these
    /// arrays.
    /// </summary>
    class I9Constant
    {
        /// <summary>
        /// Every member is static, so callers reach them through the class name without an
        /// instance.
        /// </summary>
        public I9Constant()
        {
        }


        //查询硬件序列号
        public static byte[] GET_TERMINAL_TYPE = { 0x00, 0x09, 0x1B, 0x04, 0x00, 0x00 };
        //查询当前设备是否存在某个应用
        public static byte[] GET_KERNEL_INFO = { 0x00, 0x09, 0xF5, 0x04, 0x00, 0x02 };
        //查询终端信息
        public static byte[] GET_TERMINAL_INFO = { 0x00, 0x02, 0x00, 0x04, 0x00, 0x00 };
        //终止交易
        public static byte[] STOP_TRADE = { 0x00, 0x09, 0x07, 0x04, 0x00, 0x00 };
        //读取卡号
        public static byte[] READ_CARD = { 0x00, 0x02, 0xA0 };
        //设置自动关机
        public static byte[] AUTO_SHUTDOWM = { 0x00, 0x09, 0x08, 0x04, 0x00, 0x01 };
        //AID配置
        public static byte[] AID = { 0x00, 0x09, 0x22, 0x04 };
        //联机指令
        public static byte[] ONLINE_RESPONSE = { 0x00, 0x02, 0xA1, 0x04 };
        //设置时间
        public static byte[] SET_TIME = { 0x00, 0x09, 0x31, 0x04 };
        //读取时间
        public static byte[] GET_TIME = { 0x00, 0x09, 0x32, 0x04, 0x00, 0x00 };
        //打开蓝牙
        public static byte[] OPEN_BT = { 0x00, 0x09, 0x83, 0x04, 0x00, 0x00 };
        //关闭蓝牙
        public static byte[] CLOSE_BT = { 0x00, 0x09, 0x82, 0x04, 0x00, 0x00 };
        //透传
        public static byte[] TOU_CHUAN = { 0x00, 0x02, 0xE2 };
        //打开NFC-IC卡
        public static byte[] OPEN_NFC_IC = { 0x00, 0x02, 0xE0 };
        //关闭NFC-IC卡
        public static byte[] CLOSE_NFC_IC = { 0x00, 0x02, 0xE1, 0x04, 0x00, 0x00 };
        //获取电量
        public static byte[] GET_ELECTRIC_QUANTITY = { 0x00, 0x09, 0x13, 0x04, 0x00, 0x00 };
        //查询DDL日志
        public static byte[] CHECK_UPGRADE_RESULT = { 0x00, 0x05, 0x07, 0x04 };
        //计算MAC
        public static byte[] CALCULATE_MAC = { 0x00, 0x02, 0x06, 0x04 };
        //PIN加密
        public static byte[] PIN_ENCRPT = { 0x00, 0x02, 0x20, 0x04 };
        //设置商户号和收银员号
        public static byte[] SET_MERCHANT = { 0x00, 0x09, 0x11, 0x04 };
        //查询商户号和收银员号
        public static byte[] GET_MERCHANT = { 0x00, 0x09, 0x12, 0x04, 0x00, 0x00 };

        /// <summary>
        /// Four bytes long, like AID and SET_TIME, unlike six-byte entries such as GET_TIME.
        /// </summary>
        public static byte[] SEND_BT_MAC = { 0x00, 0x0b, 0x00, 0x04 };

        /// <summary>
        /// Six bytes, the same length as GET_TERMINAL_TYPE and STOP_TRADE.
        /// </summary>
        public static byte[] OVERFLOW = { 0x00, 0x09, 0x66, 0x04, 0x00, 0x00 };

        /// <summary>
        /// 密钥下载
        /// </summary>
        public static byte[] DOWNLOAD_WK = { 0x00, 0x02, 0x10, 0x04 };

        /// <summary>
        /// 扫描QR
        /// </summary>
        public static byte[] SCAN_QR_CODE = { 0x00, 0x02, 0xA1 };

        /// <summary>
        /// 电子签名
        /// </summary>
        public static byte[] ELECTRONIC_SIGNATURE = { 0x00, 0x02, 0xA2 };

        /// <summary>
        /// Its fourth byte is 0x10, where most four-byte entries in the class have 0x04.
        /// </summary>
        public static byte[] MASS_DATA = { 0x00, 0x09, 0xFF, 0x10 };

        /**
         * 终端向服务器发送“Client Hello”
         */
        public static byte[] QUEST_CLIENT_HELLO = { 0x00, 0x05, 0x01, 0x14, 0x00, 0x01 };
        /**
         * 握手1 PMS
         */
        public static byte[] SHAKE_HAND = { 0x00, 0x06, 0x00, 0x14 };
        /**
         * 握手2消息生成主密钥
         */
        public static byte[] SHAKE_HAND2 = { 0x00, 0x06, 0x01, 0x14 };
        /**
         * 查询EC签名公钥
         */
        public static byte[] EC_INFO = { 0x10, 0x01, 0x00, 0x00 };



        /// <summary>
        /// Three bytes long, like READ_CARD. Its first byte is 0x01, where most entries begin with
        /// 0x00.
        /// </summary>
        public static byte[] IC_TEST = { 0x01, 0x09, 0x67 };

        /// <summary>
        /// 固件更新请求
        /// </summary>
        public static byte[] FIRMWARE_UPDATE_REQUEST = { 0x00, 0x07, 0x01, 0x20 };

        /// <summary>
        /// 固件更新下载
        /// </summary>
        public static byte[] FIRMWARE_UPDATE_DOWNLOAD = { 0x00, 0x07, 0x02, 0x20 };
        /// <summary>
        /// 固件数据下载
        /// </summary>
        public static byte[] FIRMWARE_DOWNLOAD = { 0x00, 0x05, 0x06, 0x20 };

        /// <summary>
        /// 加密指令
        /// </summary>
        public static byte[] ENCRPT_DATA = { 0x00, 0x02, 0x04, 0x04 };



    }
}
