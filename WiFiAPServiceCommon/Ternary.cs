namespace WiFiAPService
{
    /// <summary>
    /// The answer to a check that can also fail: the installer's service checks return ERROR when
    /// the state could not be read at all.
    /// </summary>
    public enum Ternary
    {
        TRUE,
        FALSE,
        ERROR
    }
}
