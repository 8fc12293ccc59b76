namespace DataTypes
{
    /// <summary>
    /// The user's answer to taking part in location crowdsourcing.
    /// </summary>
    public enum LocationCrowdsourceState
    {
        NotAsked,
        UserConsent,
        UserDeclined
    }
}
