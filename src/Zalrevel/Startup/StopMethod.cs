namespace Zalrevel.Startup
{
    /// <summary>
    /// How a wizard step is left: forward to the next step, or back.
    /// </summary>
    public enum StopMethod
    {
        Next,
        Back
    }
}
