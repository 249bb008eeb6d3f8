namespace Balancity
{
    /// <summary>
    /// Which click sound a button plays; the order matches the values stored in the scenes.
    /// </summary>
    public enum eButtonType
    {
        Menu,
        Retry,
        Option
    }
}
