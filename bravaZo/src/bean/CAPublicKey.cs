using bravaZo.TLVprocess;
using System.Text;

namespace bravaZo.bean
{
    /// <summary>
    /// A certification authority's public key. getPubkey encodes it as TLV for the terminal to
    /// store; a key whose RID was never set encodes to no bytes, and any other value that was never
    /// set is left out.
    /// </summary>
    public class CAPublicKey
    {
        private string mRID;
        private int mCAPKI;
        private int mHashInd;
        private int mArithInd;
        private string mModul;
        private string mExponent;
        private string mExpireDate;
        private string mCheckSum;

        public void setRID(string rid) { mRID = rid; }
        public void setCAPKI(int capki) { mCAPKI = capki; }
        public void setHashInd(int hashInd) { mHashInd = hashInd; }
        public void setArithInd(int arithInd) { mArithInd = arithInd; }
        public void setModul(string modul) { mModul = modul; }
        public void setExponent(string exponent) { mExponent = exponent; }
        public void setExpireDate(string expireDate) { mExpireDate = expireDate; }
        public void setCheckSum(string checkSum) { mCheckSum = checkSum; }

        /// <summary>
        /// Tags: 9F06 RID, 9F22 key index, DF05 expiry date (yyyyMMdd as BCD), DF06 hash and DF07
        /// algorithm indicator, DF02 modulus, DF04 exponent and DF03 checksum.
        /// </summary>
        public byte[] getPubkey()
        {
            if (mRID == null)
            {
                return new byte[0];
            }
            StringBuilder tlv = new StringBuilder();
            TlvData.append(tlv, "9F06", mRID);
            TlvData.append(tlv, "9F22", Util.toHexString(mCAPKI));
            TlvData.append(tlv, "DF05", mExpireDate);
            TlvData.append(tlv, "DF06", Util.toHexString(mHashInd));
            TlvData.append(tlv, "DF07", Util.toHexString(mArithInd));
            TlvData.append(tlv, "DF02", mModul);
            TlvData.append(tlv, "DF04", mExponent);
            TlvData.append(tlv, "DF03", mCheckSum);
            return Util.HexToBin(tlv.ToString());
        }
    }
}
