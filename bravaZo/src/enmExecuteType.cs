namespace bravaZo
{
    /// <summary>
    /// The command that onExecuteSuccess reports.
    /// </summary>
    public enum enmExecuteType
    {
        ET_SET_SHUTDWON = 1,
        ET_SET_TIME = 2,
        ET_DOWNLOAD_AID = 3,
        ET_CLEAR_AID = 4,
        ET_DOWNLOAD_PUBKEY = 5,
        ET_CLEAR_PUBKEY = 6,
        ET_OPEN_APDU = 7,
    }
}
