/// <summary>
/// What the status bar's animation shows beside its text.
/// </summary>
public enum BarStatus
{
    Load,
    Success,
    Error
}
