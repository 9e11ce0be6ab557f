namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// What the query string must hold: the key alone, or the key with the model's value
    /// </summary>
    public enum QueryStringValueCondition
    {
        KeyExists,
        ValueEquals
    }
}
