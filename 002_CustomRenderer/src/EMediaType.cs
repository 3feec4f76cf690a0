namespace CustomRenderer
{
    /// <summary>
    /// Kind of media item.
    /// </summary>
    public enum EMediaType
    {
        IMAGE = 0,
        VIDEO = 1,
    }
}
