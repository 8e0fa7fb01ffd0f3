namespace jp.valtalin.minihero
{
    /// <summary>
    /// The state of one server request; noRequest when there is nothing to send.
    /// </summary>
    public enum RequestStatus
    {
        none,
        trying,
        success,
        fail,
        noRequest
    }
}
