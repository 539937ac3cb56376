namespace bravaZo
{
    /// <summary>
    /// Receives each whole frame that SDKController reads from the port.
    /// </summary>
    public interface DataInterface
    {
        /// <summary>
        /// action is the hex of the frame's command code (payload bytes 1 and 2) and data the
        /// hex of the whole frame, with its leading 02, length and trailing 03.
        /// </summary>
        void OnDataCallback(string action, string data);
    }
}
