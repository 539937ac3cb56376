namespace bravaZo.bean
{
    /// <summary>
    /// What a card read returns. EMVData1 holds the whole TLV block as hex; the other values are
    /// picked out of it.
    /// </summary>
    public class CardInfo
    {
        public string EMVData1 { get; set; }
        public byte[] OriginalTrack { get; set; }
        public byte[] OriginalTracklength { get; set; }
        public byte[] Tracks { get; set; }
        public byte[] Tracklength { get; set; }
        public byte[] IcTracks { get; set; }
        public int CardType { get; set; }
        public byte OnOrOff { get; set; }
        public byte NfcCompany { get; set; }
        public byte TradeChannel { get; set; }
        public int NfcTradeRespose { get; set; }
        public string ControlModel { get; set; }
        public string TerimalNo { get; set; }
        public string PAN1 { get; set; }
        public string CardNo { get; set; }
        public string CardexpiryDate { get; set; }
        public string CardSerial1 { get; set; }
        public string CVM1 { get; set; }
        public string KSN { get; set; }

        public void setKSN(string ksn)
        {
            KSN = ksn;
        }
    }
}
