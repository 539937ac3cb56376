/*
 * Drives either an I9 or an M6 card terminal through one facade. openPort records a device type,
 * and every later call uses the I9 controller when that type contains "I9" and the M6 controller
 * otherwise. Commands such as getTerminalInfo, processSwipeCard and stopTrade only start work on
 * the device. Results are published through the static setReadMsg, and a caller collects them with
 * getReadMsg, which polls the shared readStatus. Swipe requests are built as hex tag-length-value
 * strings and converted to bytes before startEmvProcess. updateAIDAndCaKey loads fixed AID and CA
 * key tables built by the private helpers.
 */
using System;
using System.Threading;

namespace BravaZoShare
{
    /// <summary>
    /// Each instance holds its own listener and controller references, but the reply state and
    /// device type below are static, so every instance shares them.
    /// </summary>
    public class Cloud9BravaZo
    {

        /// <summary>
        /// Both controllers are fetched in the constructor; each device call uses only the one
        /// chosen by ldeviceType.
        /// </summary>
        private bravaZo.I9Controller i9Controller;
        private bravaZo.M6PlusController m6Controller;
        /// <summary>
        /// Shared by all instances; the constructor calls setLog(false) and saveFile(false) on it,
        /// and m6ProcessSwipeCard logs the date through it.
        /// </summary>
        private static bravaZo.Logger logger = bravaZo.Logger.greateInstance();   
        /// <summary>
        /// Null until setReadMsg first runs. Each call replaces the builder rather than changing
        /// it, so a builder already handed out by getReadMsg keeps its text.
        /// </summary>
        private static System.Text.StringBuilder readMsg;
        /// <summary>
        /// Status_Wait until a result is published. Each call whose result getReadMsg waits for
        /// sets it back to Status_Wait before it starts, and getReadMsg takes the result.
        /// </summary>
        private static volatile READ_STATUS readStatus;
        /// <summary>
        /// Guards readMsg and readStatus together, so a reader under the lock never sees a new
        /// status paired with an old message.
        /// </summary>
        private static readonly object mReadLock = new object();
        /// <summary>
        /// Set by openPort and read by every device call; it is null before openPort, and close,
        /// stopTrade, getTerminalInfo, processSwipeCard and updateAIDAndCaKey then throw
        /// NullReferenceException. Contains("I9") is case-sensitive, so "i9" selects the M6
        /// controller.
        /// </summary>
        private static String ldeviceType;
        private bravaZo.TerminalInfoListstener mTerminalInfoListstener;

        /// <summary>
        /// Every message in this class goes out at INFO level through ZLogger, not through the
        /// static logger field.
        /// </summary>
        public static void LocalLogger(string str)
        {
            BravaZoSahreLog.ZLogger.getInstance().writeLog(str, BravaZoSahreLog.LogType.INFO);
        }

        /// <summary>
        /// Publishes a device result. Once the status stored here is not Status_Wait, any
        /// getReadMsg or apiSleep loop ends at its next poll.
        /// </summary>
        public static void setReadMsg(String msg, READ_STATUS status)
        {
            lock (mReadLock)
            {
                readMsg = new System.Text.StringBuilder(msg);
                readStatus = status;
            }
        }

        public Cloud9BravaZo()
        {
            // The same listener object is handed to both controllers.
            mTerminalInfoListstener = new TerminalInfoListstenerCall();
            i9Controller = bravaZo.I9Controller.GetInstance(mTerminalInfoListstener);
            m6Controller = bravaZo.M6PlusController.GetInstance(mTerminalInfoListstener);
            logger.setLog(false);
            logger.saveFile(false);
        }

        /// <param name="portName">the connect com port string  eg:COM1</param>
        public bool openPort(String deviceType, String portName, int baudRate = 115200)
        {
            LocalLogger("openPort" + deviceType);
            bool ret = false;
            try
            {
                // The type is stored before the open is tried, so a failed open still decides the
                // controller used by every later call. A null deviceType throws inside the try,
                // the method returns false, and ldeviceType stays null.
                ldeviceType = deviceType;
                if (ldeviceType.Contains("I9"))
                {
                    ret = i9Controller.openPort(portName, baudRate);
                }
                else
                {
                    ret = m6Controller.openPort(portName, baudRate);
                }
            }
            catch
            {
                ret = false;
            }
             return ret;
        }

        /// <summary>
        /// Needs openPort to have run first, as the other device calls do.
        /// </summary>
        public void close()
        {
            LocalLogger("close");
            if(ldeviceType.Contains("I9"))
            {
                i9Controller.close();
            }
            else
            {
                m6Controller.close();
            }
        }

        public void stopTrade()
        {
            LocalLogger("stopTrade");
            // Resetting drops any result not yet taken, so a following getReadMsg waits for
            // whatever arrives after this stop request.
            readStatus = READ_STATUS.Status_Wait;
            if (ldeviceType.Contains("I9"))
            {
                i9Controller.stopTrade();
            }
            else
            {
                m6Controller.stopTrade();
            }
        }

        public void updateAIDAndCaKey()
        {
            // Both branches load the same three AIDs and CA keys 5 and 6. The replies are not
            // passed back to the caller; they only cut each 100 ms pause short.
            if (ldeviceType.Contains("I9"))
            {
                // A pause after each download lets its reply clear the reading gate before the next one.
                i9Controller.downloadAIDParameters(buildEMVContactAID("A0000000041010"));
                apiSleep(100);
                i9Controller.downloadAIDParameters(buildEMVContactAID("A0000000042203"));
                apiSleep(100);
                i9Controller.downloadAIDParameters(buildEMVContactAID("A0000000043060"));
                apiSleep(100);
                
                i9Controller.downloadPublicKey(buildCAPublicKey("A000000004", 5));
                apiSleep(100);
                i9Controller.downloadPublicKey(buildCAPublicKey("A000000004", 6));
                apiSleep(100);
            }
            else
            {
                // The M6 branch sends the same sequence, in the same order, as the I9 branch.
                m6Controller.downloadAIDParameters(buildEMVContactAID("A0000000041010"));
                apiSleep(100);
                m6Controller.downloadAIDParameters(buildEMVContactAID("A0000000042203"));
                apiSleep(100);
                m6Controller.downloadAIDParameters(buildEMVContactAID("A0000000043060"));
                apiSleep(100);
                m6Controller.downloadPublicKey(buildCAPublicKey("A000000004", 5));
                apiSleep(100);
                m6Controller.downloadPublicKey(buildCAPublicKey("A000000004", 6));
                apiSleep(100);
            }
        }

        /// <summary>
        /// Waits up to utime milliseconds in 20 ms steps and stops at the first poll after
        /// readStatus leaves Status_Wait. For example, 100 gives at most five sleeps and 30 gives
        /// two, about 40 ms. Zero or negative utime returns at once.
        /// </summary>
        public void apiSleep(int utime)
        {
            int tempcount = 20;
            // Resetting first means a result left from an earlier command cannot end this wait.
            // The result that ends it is left in place rather than taken.
            readStatus = READ_STATUS.Status_Wait;
            while ((READ_STATUS.Status_Wait == readStatus) && (0 < utime))
            {
                Thread.Sleep(tempcount);
                utime = utime - tempcount;
            }

        }

        /// <summary>
        /// Blocks up to timeout seconds in 100 ms steps, e.g. timeout 30 gives at most 300 polls,
        /// unless a result has already arrived; it takes that result, so the next call waits for a
        /// new one. Returns the READ_STATUS value as an int; msg is the last text stored by
        /// setReadMsg, which may be null or left over from an earlier call when the wait times out.
        /// </summary>
        public int getReadMsg(out System.Text.StringBuilder msg, int timeout)
        {
            LocalLogger("getReadMsg");

            // A zero or negative timeout skips the loop, so the call at once returns either a
            // result that has already arrived or Status_TimeOut.
            int timeTemp = timeout * 1000;
            int tempcount = 100;
            // The loop reads the volatile field without the lock; volatile makes each pass see the
            // latest value written by setReadMsg.
            while ((READ_STATUS.Status_Wait == readStatus) && (0 < timeTemp))
            {
                Thread.Sleep(tempcount);
                timeTemp = timeTemp - tempcount;
            }

            READ_STATUS status;
            // Checking, reading and resetting under mReadLock means a racing setReadMsg either
            // lands first and is returned here, or lands after and is kept for the next call.
            lock (mReadLock)
            {
                // Only a wait that ends with no result is a timeout.
                if (READ_STATUS.Status_Wait == readStatus)
                {
                    readStatus = READ_STATUS.Status_TimeOut;
                }
                msg = readMsg;
                status = readStatus;
                // The result is taken, so the next call waits for a new one.
                readStatus = READ_STATUS.Status_Wait;
            }
            LocalLogger("Return Status:" + status.ToString());
            return (int)status;
        }

        public void getTerminalInfo()
        {
            LocalLogger("getTerminalInfo");
            // The reset makes a later getReadMsg wait for the reply to this request rather than
            // return an older one.
            readStatus = READ_STATUS.Status_Wait;
            if (ldeviceType.Contains("I9"))
            {
                i9Controller.GetTerminalInfo();
            }
            else
            {
                m6Controller.getTerminalInfo(); 
            }
            LocalLogger("getTerminalInfo end");
        }
        /// <param name="tranType">tranType has to be Inquiry,Sale or Refund</param>
        public void processSwipeCard(String amount, String tranType)
        {
            LocalLogger("processSwipeCard: amount="+amount+", TransType=" + tranType);
            // Both paths share this reset, so getReadMsg waits for this transaction's result.
            readStatus = READ_STATUS.Status_Wait;
            if (ldeviceType.Contains("I9"))
            {
                // The I9 path receives only the amount; tranType is ignored and its request always
                // carries 9C value 00 from medType.
                i9processSwipeCard(amount);
                return;
            }

            // Any tranType other than exactly "Refund" or "Inquiry" falls to the last branch in
            // m6ProcessSwipeCard.
            m6ProcessSwipeCard(amount, tranType);
        }

        /// <summary>
        /// Builds one hex string of fields, each a tag, a one-byte hex length and a hex value, then
        /// HexToBin turns it into bytes for startEmvProcess. Each length must match its value's
        /// byte count; for example, 1F02 has length 04 for eight hex digits.
        /// </summary>
        private void m6ProcessSwipeCard(String amount, String tranSale)
        {
            System.Text.StringBuilder m6EmvParam = new System.Text.StringBuilder();
            m6EmvParam.Append(bravaZo.TradeTag.TAG_1F01).Append("01").Append("70");
            m6EmvParam.Append(bravaZo.TradeTag.TAG_1F02).Append("04").Append("10000000");
            String dateTime = bravaZo.Util.getCurrentDate() + bravaZo.Util.getCurrentTime();
            logger.error("date: " + dateTime);
            // The fixed length 07 fits only a 14-hex-digit dateTime, so it depends on what
            // getCurrentDate and getCurrentTime return.
            m6EmvParam.Append(bravaZo.TradeTag.TAG_1F03).Append("07").Append(dateTime);
            m6EmvParam.Append(bravaZo.TradeTag.TAG_1F04).Append("06").Append("020100000200");
            m6EmvParam.Append(bravaZo.TradeTag.TAG_1F07).Append("03").Append("313233");
            // The amount is sent as ASCII, one byte per character, so its length is amount.Length;
            // "100" gives three bytes.
            m6EmvParam.Append(bravaZo.TradeTag.TAG_1F08).Append(bravaZo.Util.toHexString(amount.Length)).Append(bravaZo.Util.strToAcsII(amount));

            System.Text.StringBuilder emvData = new System.Text.StringBuilder();
            // 9A takes the six characters from index 2, and 9F21 takes everything from index 8. A
            // dateTime shorter than eight characters makes Substring throw.
            emvData.Append("9A").Append("03").Append(dateTime.Substring(2, 6));
            emvData.Append("9F21").Append("03").Append(dateTime.Substring(8));
            emvData.Append("5F2A").Append("02").Append("0840"); //交易货币代码

            // The comparison is exact and case-sensitive, so "refund" gets 00.
            if (tranSale == "Refund")
            {
                emvData.Append("9C").Append("01").Append("20");//交易类型 退货
            }
            else if (tranSale == "Inquiry")
            {
                emvData.Append("9C").Append("01").Append("31");
            }
            else
            {
                emvData.Append("9C").Append("01").Append("00");//交易类型 消费
            }

            emvData.Append("9F1A").Append("02").Append("0840");
            emvData.Append("9F40").Append("05").Append("F000F0A001");
            // The nested block's length is its hex character count halved, written in hex. With a
            // 14-character dateTime the parts total 64 characters, giving 32 bytes, written as 20.
            m6EmvParam.Append(bravaZo.TradeTag.TAG_1F09).Append(Convert.ToString(emvData.Length / 2, 16).ToUpper()).Append(emvData);
            LocalLogger(m6EmvParam.ToString());
            m6Controller.startEmvProcess(50, bravaZo.Util.HexToBin(m6EmvParam.ToString()));
        }

        /// <summary>
        /// Builds the I9 request in the same tag-length-value form as the M6 path, with the fields
        /// in a different order, a fixed 9C value and an extra 1F0A field.
        /// </summary>
        private void i9processSwipeCard(String amount)
        {

            System.Text.StringBuilder emv_param = new System.Text.StringBuilder();
            emv_param.Append(bravaZo.TradeTag.TAG_1F01).Append("01").Append("71");
            int emvTransMode = 0;
            System.Text.StringBuilder supported_entry_modes = new System.Text.StringBuilder();
            // Two entry-mode values, 1 and 0 as the code stands, make up the 02 length of 1F04,
            // provided toHexString gives two hex digits per value.
            supported_entry_modes.Append(bravaZo.Util.toHexString(emvTransMode + 1));
            String merchanInputSwipeCard = "0";
            supported_entry_modes.Append(bravaZo.Util.toHexString(Int32.Parse(merchanInputSwipeCard)));
            emv_param.Append(bravaZo.TradeTag.TAG_1F04).Append("02").Append(supported_entry_modes.ToString());
            emv_param.Append(bravaZo.TradeTag.TAG_1F02).Append("04").Append("9A673630");
            String dateTime = bravaZo.Util.getCurrentDate() + bravaZo.Util.getCurrentTime();
            emv_param.Append(bravaZo.TradeTag.TAG_1F03).Append("07").Append(dateTime);
            emv_param.Append(bravaZo.TradeTag.TAG_1F07).Append("03").Append("313233");

            String curCode = "0840";
            String reference_CurrCode = "0840";
            String medType = "00";
            // These three fields are joined into one string and sent under 1F09 with the fixed
            // length 0D (13 bytes). Any change to a value or tag here must keep that length right.
            String emv_addParam = bravaZo.TradeTag.TAG_9C + "01" + medType + bravaZo.TradeTag.TAG_9F1A + "02" + curCode + bravaZo.TradeTag.TAG_5F2A + "02" + reference_CurrCode;
            emv_param.Append(bravaZo.TradeTag.TAG_1F09).Append("0D").Append(emv_addParam);
            String hexAmount = bravaZo.Util.toHexString(amount.Length);
            // As in the M6 path, the amount is ASCII and its length equals its character count.
            emv_param.Append(bravaZo.TradeTag.TAG_1F08).Append(hexAmount).Append(bravaZo.Util.strToAcsII(amount));
            emv_param.Append(bravaZo.TradeTag.TAG_1F0A).Append("02").Append("3839");
            LocalLogger(emv_param.ToString());
            i9Controller.startEmvProcess(50, bravaZo.Util.HexToBin(emv_param.ToString()));
        }

        /// <summary>
        /// Fills an AIDParameters for three known AIDs, with identical settings apart from the AID
        /// itself. Any other AID returns the object with no setter called, and only matched AIDs
        /// are logged.
        /// </summary>
        private bravaZo.bean.AIDParameters buildEMVContactAID(String AID)
        {
            bravaZo.bean.AIDParameters aid_param = new bravaZo.bean.AIDParameters();

            switch (AID)
            {
                case "A0000000041010":
                    LocalLogger("buildEMVContactAID:" + AID);
                    {
                        aid_param.setAID("A0000000041010");
                        aid_param.setAppVerNum("0002");
                        aid_param.setAsi(1);
                        aid_param.setTacDefault("FE50BCA000");
                        aid_param.setTacOnline("FE50BCF800");
                        aid_param.setTacDecline("0000000000");
                        aid_param.setFloorLimit("00000000");
                        aid_param.setThreshold("00000000");
                        aid_param.setMaxTargetPercent(0);
                        aid_param.setTargetPercent(0);
                        aid_param.setTermDDOL("9F3704");
                        aid_param.setVlptranslimit("000000999999");
                        aid_param.setTermcvm_limit("000000999999");
                        aid_param.setClessofflinelimitamt("000000000000");
                    }
                    break;
                case "A0000000042203":
                    LocalLogger("buildEMVContactAID:" + AID);
                    {
                        aid_param.setAID("A0000000042203");
                        aid_param.setAppVerNum("0002");
                        aid_param.setAsi(1);
                        aid_param.setTacDefault("FE50BCA000");
                        aid_param.setTacOnline("FE50BCF800");
                        aid_param.setTacDecline("0000000000");
                        aid_param.setFloorLimit("00000000");
                        aid_param.setThreshold("00000000");
                        aid_param.setMaxTargetPercent(0);
                        aid_param.setTargetPercent(0);
                        aid_param.setTermDDOL("9F3704");
                        aid_param.setVlptranslimit("000000999999");
                        aid_param.setTermcvm_limit("000000999999");
                        aid_param.setClessofflinelimitamt("000000000000");
                    }
                    break;
                case "A0000000043060":
                    LocalLogger("buildEMVContactAID:" + AID);
                    {
                        aid_param.setAID("A0000000043060");
                        aid_param.setAppVerNum("0002");
                        aid_param.setAsi(1);
                        aid_param.setTacDefault("FE50BCA000");
                        aid_param.setTacOnline("FE50BCF800");
                        aid_param.setTacDecline("0000000000");
                        aid_param.setFloorLimit("00000000");
                        aid_param.setThreshold("00000000");
                        aid_param.setMaxTargetPercent(0);
                        aid_param.setTargetPercent(0);
                        aid_param.setTermDDOL("9F3704");
                        aid_param.setVlptranslimit("000000999999");
                        aid_param.setTermcvm_limit("000000999999");
                        aid_param.setClessofflinelimitamt("000000000000");
                    }
                    break;
            }
            return aid_param;
        }

        /// <summary>
        /// Covers the same three AIDs as the contact table. Only A0000000041010 differs, using
        /// F45084800C for both TacDefault and TacOnline. An unmatched AID again returns an object
        /// with nothing set.
        /// </summary>
        private bravaZo.bean.AIDParameters buildEMVContactlessAID(String AID)
        {
            bravaZo.bean.AIDParameters aid_param = new bravaZo.bean.AIDParameters();


            switch (AID)
            {
                case "A0000000041010":
                    {
                        aid_param.setAID("A0000000041010");
                        aid_param.setAppVerNum("0002");
                        aid_param.setAsi(1);
                        aid_param.setTacDefault("F45084800C");
                        aid_param.setTacOnline("F45084800C");
                        aid_param.setTacDecline("0000000000");
                        aid_param.setFloorLimit("00000000");
                        aid_param.setThreshold("00000000");
                        aid_param.setMaxTargetPercent(0);
                        aid_param.setTargetPercent(0);
                        aid_param.setTermDDOL("9F3704");
                        aid_param.setVlptranslimit("000000999999");
                        aid_param.setTermcvm_limit("000000999999");
                        aid_param.setClessofflinelimitamt("000000000000");
                    }
                    break;
                case "A0000000043060":
                    {
                        aid_param.setAID("A0000000043060");
                        aid_param.setAppVerNum("0002");
                        aid_param.setAsi(1);
                        aid_param.setTacDefault("FE50BCA000");
                        aid_param.setTacOnline("FE50BCF800");
                        aid_param.setTacDecline("0000000000");
                        aid_param.setFloorLimit("00000000");
                        aid_param.setThreshold("00000000");
                        aid_param.setMaxTargetPercent(0);
                        aid_param.setTargetPercent(0);
                        aid_param.setTermDDOL("9F3704");
                        aid_param.setVlptranslimit("000000999999");
                        aid_param.setTermcvm_limit("000000999999");
                        aid_param.setClessofflinelimitamt("000000000000");
                    }
                    break;
                case "A0000000042203":
                    {
                        aid_param.setAID("A0000000042203");
                        aid_param.setAppVerNum("0002");
                        aid_param.setAsi(1);
                        aid_param.setTacDefault("FE50BCA000");
                        aid_param.setTacOnline("FE50BCF800");
                        aid_param.setTacDecline("0000000000");
                        aid_param.setFloorLimit("00000000");
                        aid_param.setThreshold("00000000");
                        aid_param.setMaxTargetPercent(0);
                        aid_param.setTargetPercent(0);
                        aid_param.setTermDDOL("9F3704");
                        aid_param.setVlptranslimit("000000999999");
                        aid_param.setTermcvm_limit("000000999999");
                        aid_param.setClessofflinelimitamt("000000000000");
                    }
                    break;
            }

            return aid_param;
        }

        /// <summary>
        /// Fills a key only for RID A000000004 with index 5 or 6. Any other RID or index returns a
        /// CAPublicKey with nothing set. Modulus, exponent and checksum are fixed hex strings
        /// passed to the setters as given.
        /// </summary>
        private bravaZo.bean.CAPublicKey buildCAPublicKey(String ID, int index)
        {

            bravaZo.bean.CAPublicKey caKey = new bravaZo.bean.CAPublicKey();


            if (ID == "A000000004")
            {
                switch (index)
                {
                    case 5:
                        LocalLogger("buildCAPublicKey:" + ID);
                        caKey.setRID("A000000004");
                        caKey.setCAPKI(5);
                        caKey.setHashInd(1);
                        caKey.setArithInd(1);
                        caKey.setModul("B8048ABC30C90D976336543E3FD7091C8FE4800DF820ED55E7E94813ED00555B573FECA3D84AF6131A651D66CFF4284FB13B635EDD0EE40176D8BF04B7FD1C7BACF9AC7327DFAA8AA72D10DB3B8E70B2DDD811CB4196525EA386ACC33C0D9D4575916469C4E4F53E8E1C912CC618CB22DDE7C3568E90022E6BBA770202E4522A2DD623D180E215BD1D1507FE3DC90CA310D27B3EFCCD8F83DE3052CAD1E48938C68D095AAC91B5F37E28BB49EC7ED597");
                        caKey.setExponent("03");
                        caKey.setExpireDate("20241231");
                        caKey.setCheckSum("EBFA0D5D06D8CE702DA3EAE890701D45E274C845");
                        break;
                    case 6:
                        LocalLogger("buildCAPublicKey:" + ID);
                        caKey.setRID("A000000004");
                        caKey.setCAPKI(6);
                        caKey.setHashInd(1);
                        caKey.setArithInd(1);
                        caKey.setModul("CB26FC830B43785B2BCE37C81ED334622F9622F4C89AAE641046B2353433883F307FB7C974162DA72F7A4EC75D9D657336865B8D3023D3D645667625C9A07A6B7A137CF0C64198AE38FC238006FB2603F41F4F3BB9DA1347270F2F5D8C606E420958C5F7D50A71DE30142F70DE468889B5E3A08695B938A50FC980393A9CBCE44AD2D64F630BB33AD3F5F5FD495D31F37818C1D94071342E07F1BEC2194F6035BA5DED3936500EB82DFDA6E8AFB655B1EF3D0D7EBF86B66DD9F29F6B1D324FE8B26CE38AB2013DD13F611E7A594D675C4432350EA244CC34F3873CBA06592987A1D7E852ADC22EF5A2EE28132031E48F74037E3B34AB747F");
                        caKey.setExponent("03");
                        caKey.setExpireDate("20331231");
                        caKey.setCheckSum("F910A1504D5FFB793D94F3B500765E1ABCAD72D9");
                        break;
                }
            }
            return caKey;
        }

    }//endclass
}//end namespace

/// <summary>
/// Declared outside any namespace. getReadMsg returns these as ints: 0 for success and negatives
/// for failure. It never returns Status_Wait's 1, because a wait still pending at the end becomes
/// Status_TimeOut.
/// </summary>
public enum READ_STATUS
{
    Status_Wait = 1,
    Status_Success = 0,
    Status_Error = -1,
    Status_Cancel = -2,
    Status_TimeOut = -3,
    Status_Unabliable = -4,
}
