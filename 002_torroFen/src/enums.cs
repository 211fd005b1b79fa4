namespace torroFen
{
    /// <summary>
    /// The kind of a transaction, as the operation list on the expense page orders them.
    /// </summary>
    public enum typeTrans
    {
        expense = 0,
        income = 1,
        transfer = 2
    }

    /// <summary>
    /// The account types stored in master.xml (acc/@typ).
    /// </summary>
    public enum accType
    {
        cash = 0,
        cc = 1,
        saving = 2,
        goal = 3
    }

    /// <summary>
    /// How a recurrence repeats: on a day of the month, on its last day, or on a day of the week.
    /// </summary>
    public enum repeatType
    {
        monthly = 0,
        last = 1,
        weekly = 2
    }
}
