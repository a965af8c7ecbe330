namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// The buttons MessageBox shows; MessageBoxViewModel.SetButtonVisibility maps each to the
    /// visible buttons.
    /// </summary>
    public enum MessageBoxButtons
    {
        None,
        OK,
        OKCancel,
        OKClose,
        YesNo,
        YesNoCancel
    }
}
