/*
 * A leaderboard entry that ties a person, a template and a measured variable to a numeric value
 * and a position. Every setter raises PropertyChanged, so bound views refresh the formatted value
 * and hide entries whose position is above 9.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Properties;

namespace Privivia.ObdeRex.Domain.Entities.Tests;

public class Rank : INotifyPropertyChanged
{
    private double _value;
    private int _position;
    private bool _isVisible;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Rank Id
    /// </summary>
    public int RankId { get; set; }

    /// <summary>
    /// Person
    /// </summary>
    public IPerson Person { get; set; }

    /// <summary>
    /// Template
    /// </summary>
    public ITemplate Template { get; set; }

    /// <summary>
    /// Tests Variable
    /// </summary>
    public Variable TestVariable { get; set; }

    /// <summary>
    /// The Svalue change is raised as well because that text is computed from _value and has no
    /// setter of its own.
    /// </summary>
    public double Value
    {
        get => _value;
        set
        {
            _value = value;
            NotifyOnPropertyChanged(nameof(Value));
            NotifyOnPropertyChanged(nameof(Svalue));
        }
    }

    /// <summary>
    /// In order to format and display special value for the test
    /// </summary>
    public string Svalue
    {
        // JumpHeight is shown with one decimal and FinishTime with three, so 0.4567 becomes "0.5"
        // or "0.457". The decimal separator follows the current culture. Any other variable shows
        // "0" whatever the value.
        get
        {
            var sVal = "0";

            switch (TestVariable)
            {
                case Variable.JumpHeight:
                    sVal = _value.ToString("F1");
                    break;

                case Variable.FinishTime:
                    sVal = _value.ToString("F3");
                    break;

                default:
                    break;
            }
            return sVal;
        }
    }

    public int Position
    {
        get => _position;
        set
        {
            _position = value;
            // Positions 9 and below are visible, and 10 and above are hidden. IsVisible raises its
            // own change before Position's, and both are raised even when the value is unchanged.
            if (value > 9)
                IsVisible = false;
            else
                IsVisible = true;
            NotifyOnPropertyChanged(nameof(Position));
        }
    }

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            _isVisible = value;
            NotifyOnPropertyChanged(nameof(IsVisible));
        }
    }

    [NotifyPropertyChangedInvocator]
    protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
