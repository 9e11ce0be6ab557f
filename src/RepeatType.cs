namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// Recurrence of an event
    /// </summary>
    public enum RepeatType
    {
        Never,
        EveryMonth,
        EveryYear
    }
}
