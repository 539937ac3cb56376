namespace bravaZo
{
    /// <summary>
    /// Tags of the trade data that starts a card read, as hex text.
    /// </summary>
    public class TradeTag
    {
        public static readonly string TAG_1F01 = "1F01";
        public static readonly string TAG_1F02 = "1F02";
        public static readonly string TAG_1F03 = "1F03";
        public static readonly string TAG_1F04 = "1F04";
        public static readonly string TAG_1F07 = "1F07";
        public static readonly string TAG_1F08 = "1F08";
        public static readonly string TAG_1F09 = "1F09";
        public static readonly string TAG_1F0A = "1F0A";
        public static readonly string TAG_9C = "9C";
        public static readonly string TAG_9F1A = "9F1A";
        public static readonly string TAG_5F2A = "5F2A";
    }
}
