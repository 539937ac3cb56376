using bravaZo.TLVprocess;
using System.Text;

namespace bravaZo.bean
{
    /// <summary>
    /// One application's EMV parameters. getAIDDate encodes them as TLV for the terminal to store;
    /// a value that was never set is left out.
    /// </summary>
    public class AIDParameters
    {
        private string mAID;
        private string mAppVerNum;
        private int mAsi;
        private string mTacDefault;
        private string mTacOnline;
        private string mTacDecline;
        private string mFloorLimit;
        private string mThreshold;
        private int mMaxTargetPercent;
        private int mTargetPercent;
        private string mTermDDOL;
        private string mVlptranslimit;
        private string mTermcvm_limit;
        private string mClessofflinelimitamt;

        public void setAID(string aid) { mAID = aid; }
        public void setAppVerNum(string appVerNum) { mAppVerNum = appVerNum; }
        public void setAsi(int asi) { mAsi = asi; }
        public void setTacDefault(string tacDefault) { mTacDefault = tacDefault; }
        public void setTacOnline(string tacOnline) { mTacOnline = tacOnline; }
        public void setTacDecline(string tacDecline) { mTacDecline = tacDecline; }
        public void setFloorLimit(string floorLimit) { mFloorLimit = floorLimit; }
        public void setThreshold(string threshold) { mThreshold = threshold; }
        public void setMaxTargetPercent(int maxTargetPercent) { mMaxTargetPercent = maxTargetPercent; }
        public void setTargetPercent(int targetPercent) { mTargetPercent = targetPercent; }
        public void setTermDDOL(string termDDOL) { mTermDDOL = termDDOL; }
        public void setVlptranslimit(string vlptranslimit) { mVlptranslimit = vlptranslimit; }
        public void setTermcvm_limit(string termcvm_limit) { mTermcvm_limit = termcvm_limit; }
        public void setClessofflinelimitamt(string clessofflinelimitamt) { mClessofflinelimitamt = clessofflinelimitamt; }

        /// <summary>
        /// Tags: 9F06 AID, 9F09 version, DF01 selection indicator, DF11/DF12/DF13 terminal action
        /// codes default/online/denial, 9F1B floor limit, DF15 threshold, DF16/DF17 maximum and
        /// target percentage, DF14 default DDOL, 9F7B low-value limit, DF21 CVM limit and DF19
        /// contactless offline limit.
        /// </summary>
        public byte[] getAIDDate()
        {
            if (mAID == null)
            {
                return new byte[0];
            }
            StringBuilder tlv = new StringBuilder();
            TlvData.append(tlv, "9F06", mAID);
            TlvData.append(tlv, "9F09", mAppVerNum);
            TlvData.append(tlv, "DF01", Util.toHexString(mAsi));
            TlvData.append(tlv, "DF11", mTacDefault);
            TlvData.append(tlv, "DF12", mTacOnline);
            TlvData.append(tlv, "DF13", mTacDecline);
            TlvData.append(tlv, "9F1B", mFloorLimit);
            TlvData.append(tlv, "DF15", mThreshold);
            TlvData.append(tlv, "DF16", Util.toHexString(mMaxTargetPercent));
            TlvData.append(tlv, "DF17", Util.toHexString(mTargetPercent));
            TlvData.append(tlv, "DF14", mTermDDOL);
            TlvData.append(tlv, "9F7B", mVlptranslimit);
            TlvData.append(tlv, "DF21", mTermcvm_limit);
            TlvData.append(tlv, "DF19", mClessofflinelimitamt);
            return Util.HexToBin(tlv.ToString());
        }
    }
}
