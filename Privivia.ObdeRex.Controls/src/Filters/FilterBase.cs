using System.ComponentModel;
using System.Runtime.CompilerServices;
using Privivia.ObdeRex.Controls.Annotations;
using Privivia.ObdeRex.Domain.Entities.Enums;

namespace Privivia.ObdeRex.Controls.Filters
{
  public class FilterBase : INotifyPropertyChanged
  {
    /// <summary>
    /// Selected and AppliedFilterString raise a change on every set, even when the value is
    /// unchanged.
    /// </summary>
    private bool _selected;
    private string _appliedFilterString;
    public event PropertyChangedEventHandler PropertyChanged;

    public bool Selected
    {
      get { return _selected; }
      set { _selected = value;
        OnPropertyChanged(nameof(Selected));
      }
    }

    public string AppliedFilterString
    {
      get { return _appliedFilterString; }
      set
      {
        _appliedFilterString = value;
        OnPropertyChanged(nameof(AppliedFilterString));
      }
    }

    /// <summary>
    /// Has no change notification; the subclass constructors set it once.
    /// </summary>
    public FilterTypes FilterType { get; set; }

    [NotifyPropertyChangedInvocator]
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public FilterBase()
    {   
    }
  }
}
