namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// The answer MessageBox.Show returns: the button's command, or Close after a timeout or
    /// CloseIt.
    /// </summary>
    public enum MessageBoxResult
    {
        Yes,
        No,
        Cancel,
        Close,
        Ok
    }
}
