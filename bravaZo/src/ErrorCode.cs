/*
 * Defines numeric error codes as a high byte plus a low byte counting up. For example,
 * ERROR_CODE_201 is (2 << 8) + 1 = 513, and each following field adds one.
 */
namespace bravaZo
{
    public class ErrorCode
    {
        public ErrorCode()
        {
        }

        /// <summary>
        /// The fields are static readonly rather than const, so they cannot be used as switch case
        /// labels.
        /// </summary>
        public static readonly int ERROR_CODE_201 = (2 << 8) + 1; //打开读卡器失败
        public static readonly int ERROR_CODE_202 = ERROR_CODE_201 + 1;//寻卡失败
        public static readonly int ERROR_CODE_203 = ERROR_CODE_202 + 1; //输入pin时间已超时
        public static readonly int ERROR_CODE_204 = ERROR_CODE_203 + 1; //重复操作
        public static readonly int ERROR_CODE_205 = ERROR_CODE_204 + 1; //串口关闭
        public static readonly int ERROR_CODE_206 = ERROR_CODE_205 + 1; //展示图形时间已超时
        public static readonly int ERROR_CODE_207 = ERROR_CODE_206 + 1; //展示图形超出屏幕范围
        public static readonly int ERROR_CODE_208 = ERROR_CODE_207 + 1; //蓝牙开关异常
        public static readonly int ERROR_CODE_209 = ERROR_CODE_208 + 1; //终端被锁
        /// <summary>
        /// Restarts at (2 &lt;&lt; 8) + 16 = 528, so codes 210 to 215 are 528 to 533, and no code
        /// between 522 and 527 is defined.
        /// </summary>
        public static readonly int ERROR_CODE_210 = (2 << 8) + 16; //卡片流程终止
        public static readonly int ERROR_CODE_211 = ERROR_CODE_210 + 1; //应用被锁定
        public static readonly int ERROR_CODE_212 = ERROR_CODE_211 + 1; //已选择应用的AID结束
        public static readonly int ERROR_CODE_213 = ERROR_CODE_212 + 1; //外部联机APP处理失败
        public static readonly int ERROR_CODE_214 = ERROR_CODE_213 + 1; //无匹配应用
        public static readonly int ERROR_CODE_215 = ERROR_CODE_214 + 1; //通讯数据异常
        /// <summary>
        /// Gives 1281 here and 4097 for the download code below.
        /// </summary>
        public static readonly int ERROR_CODE_501 = (5 << 8) + 1; //关机
        public static readonly int DOWNLOAD_PROGRESS_ERROR_CODE_1001 = (16 << 8) + 1;
    }
}
