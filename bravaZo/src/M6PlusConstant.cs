/*
 * Gathers the command byte sequences for each terminal operation as public static arrays on one
 * class, so callers read them through the class name and no instance is needed. Each field stands
 * alone, with no shared state and no required order. The Chinese note above each field is the only
 * statement of what it is for. The arrays come in three lengths (six, four and three bytes), so
 * the commands do not share one fixed size.
 */
namespace bravaZo
{
    /// <summary>
    /// Paired commands differ in length: GET_TIME and GET_MERCHANT are six bytes ending in two zero
    /// bytes, while SET_TIME and SET_MERCHANT stop after four, and OPEN_NFC_IC has three bytes
    /// against the six of CLOSE_NFC_IC. OPEN_BT and CLOSE_BT differ only in their third byte.
    /// SCAN_QR_CODE equals the first three bytes of ONLINE_RESPONSE, so matching only those leading
    /// bytes would not tell the two apart. EC_INFO and IC_TEST are the only arrays whose first byte
    /// is not zero.
    /// </summary>
    public class M6PlusConstant
    {

        /**
         * @Desc:该端口主要是用来获取终端支持的读卡类型或者查询终端是否支持蓝牙。
         */
        public static byte[] GET_TERMINAL_TYPE = new byte[] { 0x00, 0x09, 0x1b, 0x04, 0x00, 0x00 };
        /**
         * @Desc：获取内核，判断是否处于测试环境（BP/TEST）
         */
        public static byte[] GET_KERNEL_INFO = new byte[] { 0x00, 0x09, 0xf5, 0x04, 0x00, 0x02 };
        /**
         * @Desc：获取终端基本信息和后台数据下载。
         */
        public static byte[] GET_TERMINAL_INFO = new byte[] { 0x00, 0x02, 0x00, 0x04, 0x00, 0x00 };

        /**
         * @Desc:停止交易接口
         */
        public static byte[] STOP_TRADE = new byte[] { 0x00, 0x09, 0x07, 0x04, 0x00, 0x00 };


        /**
         * @Desc:读卡原始消费。
         */
        public static byte[] READ_CARD = new byte[] { 0x00, 0x02, 0xa0 };

        /**
         * @Desc:关机接口
         */
        public static byte[] AUTO_SHUTDOWM = new byte[] { 0x00, 0x09, 0x08, 0x04, 0x00, 0x01 };

        /**
         * @Desc:白卡交易时，通过06 20报文送入TLV数据，每个TLV数据之间需要4字节的间隔区
         */
        public static byte[] AID = new byte[] { 0x00, 0x09, 0x22, 0x04 };


        /**
         * @Desc:白卡联机处理响应接收接口
         */
        public static byte[] ONLINE_RESPONSE = new byte[] { 0x00, 0x02, 0xa1, 0x04 };

        /**
         * @Desc:设置时间
         */
        public static byte[] SET_TIME = new byte[] { 0x00, 0x09, 0x31, 0x04 };

        /**
         * @Desc:获取时间
         */
        public static byte[] GET_TIME = new byte[] { 0x00, 0x09, 0x32, 0x04, 0x00, 0x00 };

        /**
         * @Desc:打开蓝牙
         */
        public static byte[] OPEN_BT = new byte[] { 0x00, 0x09, 0x83, 0x04, 0x00, 0x00 };

        /**
         * @Desc:关闭蓝牙
         */
        public static byte[] CLOSE_BT = new byte[] { 0x00, 0x09, 0x82, 0x04, 0x00, 0x00 };

        /**
         * @Desc:透传
         */
        public static byte[] TOU_CHUAN = new byte[] { 0x00, 0x02, 0xE2 };

        /**
         * @Desc:打开NFC/IC
         */
        public static byte[] OPEN_NFC_IC = new byte[] { 0x00, 0x02, 0xe0 };

        /**
         * @Desc:关闭NFC/IC
         */
        public static byte[] CLOSE_NFC_IC = new byte[] { 0x00, 0x02, 0xe1, 0x04, 0x00, 0x00 };

        /**
         * @Desc:电池电量
         */
        public static byte[] GET_ELECTRIC_QUANTITY = new byte[] { 0x00, 0x09, 0x13, 0x04, 0x00, 0x00 };

        /**
         * @Desc:查询升级结果
         */
        public static byte[] CHECK_UPGRADE_RESULT = new byte[] { 0x00, 0x05, 0x07, 0x04 };

        /**
         * @Desc:计算mac
         */
        public static byte[] CALCULATE_MAC = new byte[] { 0x00, 0x02, 0x06, 0x04 };

        /**
         * @Desc:pin加密
         */
        public static byte[] PIN_ENCRPT = new byte[] { 0x00, 0x02, 0x20, 0x04 };

        /**
         * @Desc:设置商户号
         */
        public static byte[] SET_MERCHANT = new byte[] { 0x00, 0x09, 0x11, 0x04 };

        /**
         * @Desc:获取商户号
         */
        public static byte[] GET_MERCHANT = new byte[] { 0x00, 0x09, 0x12, 0x04, 0x00, 0x00 };

        /**
         * @Desc:蓝牙专用mac获取
         */
        public static byte[] SEND_BT_MAC = new byte[] { 0x00, 0x0B, 0x00, 0x04 };

        /**
         * @Desc:溢出参数下载完成
         */
        public static byte[] OVERFLOW = new byte[] { 0x00, 0x09, 0x66, 0x04, 0x00, 0x00 };

        /**
         * @Desc:下载工作密钥
         */
        public static byte[] DOWNLOAD_WK = new byte[] { 0x00, 0x02, 0x10, 0x04 };

        /**
         * @Desc:扫码
         */
        public static byte[] SCAN_QR_CODE = new byte[] { 0x00, 0x02, 0xA1 };

        /**
         * @Desc:电子签名
         */
        public static byte[] ELECTRONIC_SIGNATURE = new byte[] { 0x00, 0x02, 0xA2 };

        /**
         * @Desc:海量数据下载
         */
        public static byte[] MASS_DATA = new byte[] { 0x00, 0x09, 0xff, 0x10 };
        /**
         * @Desc:客户端问候请求
         */
        public static byte[] QUEST_CLIENT_HELLO = new byte[] { 0x00, 0x05, 0x01, 0x14, 0x00, 0x01 };

        /**
         * @Desc:握手1
         */
        public static byte[] SHAKE_HAND = new byte[] { 0x00, 0x06, 0x00, 0x14 };

        /**
         * @Desc:握手2
         */
        public static byte[] SHAKE_HAND2 = new byte[] { 0x00, 0x06, 0x01, 0x14 };

        /**
         * @Desc:EC认证
         */
        public static byte[] EC_INFO = new byte[] { 0x10, 0x01, 0x00, 0x00 };

        /**
         * @Desc:IC手动检测
         */
        public static byte[] IC_TEST = new byte[] { 0x01, 0x09, 0x67 };

        /**
         * @Desc:固件升级请求
         */
        public static byte[] FIRMWARE_UPDATE_REQUEST = new byte[] { 0x00, 0x07, 0x01, 0x20 };

        /**
         * @Desc:固件升级下载请求
         */
        public static byte[] FIRMWARE_UPDATE_DOWNLOAD = new byte[] { 0x00, 0x07, 0x02, 0x20 };

        /**
         * @Desc:下载固件
         */
        public static byte[] FIRMWARE_DOWNLOAD = new byte[] { 0x00, 0x05, 0x06, 0x20 };

        //白卡部分

        /**
         * @Desc:加密&解密数据指令
         */
        public static byte[] ENCRPT_DATA = new byte[] { 0x00, 0x02, 0x04, 0x04 };

        /**
        * @Desc:更新KEK
        */
        public static byte[] UPDATE_KEK = new byte[] { 0x00, 0x02, 0x0D, 0x04 };

        /**
        * @Desc:更新MKDUKPT
        */
        public static byte[] UPDATE_MKDUKPT = new byte[] { 0x00, 0x02, 0x0E, 0x04 };

        /**
        * @Desc:更新SK
        */
        public static byte[] UPDATE_SK = new byte[] { 0x00, 0x02, 0x0F, 0x04 };

        /**
        * @Desc:屏幕展示文本和语音
        */
        public static byte[] DISPLAY_SOUND = new byte[] { 0x00, 0x02, 0xAA, 0x04 };
        /**
         * @Desc:用户录入前导交易
         */
        public static byte[] USER_IMPORTER = new byte[] { 0x00, 0x02, 0xAB, 0x04 };
        /**
         * @Desc:录入卡信息
         */
        public static byte[] INPORT_CARD_INFO = new byte[] { 0x00, 0x02, 0xAC, 0x3C };


    }
}
