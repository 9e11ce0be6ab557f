namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// How the client's IP address is compared with the model's
    /// </summary>
    public enum IPCompareCondition
    {
        EQUAL,
        GT,
        LT
    }
}
