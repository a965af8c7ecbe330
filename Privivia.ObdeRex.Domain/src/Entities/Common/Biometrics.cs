/*
 * Records a person's height, weight and leg length at a point in time and derives body mass index
 * from them. The Height and Weight setters also raise PropertyChanged for Bmi, because Bmi is
 * worked out on each read.
 */
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Properties;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Privivia.ObdeRex.Domain.Entities.Common;

[Serializable]
public class Biometrics : IBiometrics
{
    #region Private fields

    private DateTime _dateAndTime;

    /// <summary>
    /// Weight and height start at 0 rather than null. Bmi therefore computes 0 divided by 0 on a
    /// new instance and gives NaN until a height is set.
    /// </summary>
    private float? _weight = 0;

    private float? _height = 0;
    private float? _legLength = 0;

    #endregion Private fields

    #region Public Events

    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion Public Events

    #region Public Properties

    public int BiometricsId { get; set; }

    public float? Height
    {
        get => _height ?? default;
        set
        {
            _height = value;
            NotifyOnPropertyChanged();
            NotifyOnPropertyChanged(nameof(Bmi));
        }
    }

    public float? Weight
    {
        get => _weight;
        set
        {
            _weight = value;
            NotifyOnPropertyChanged();
            NotifyOnPropertyChanged(nameof(Bmi));
        }
    }

    public float? LegLength
    {
        get => _legLength;
        set
        {
            _legLength = value;
            NotifyOnPropertyChanged();
        }
    }

    public float? Bmi
    {
        get
        {
            if (Height.HasValue && Weight.HasValue)
                return (float?)Math.Round(Weight.Value / Math.Pow(Height.Value / 100f, 2), 2);
            return null;
        }
    }

    public DateTime DateAndTime
    {
        get => _dateAndTime;
        set
        {
            _dateAndTime = value;
            NotifyOnPropertyChanged();
        }
    }

    public IPerson Person { get; set; }

    #endregion Public Properties

    #region Protected Methods

    [NotifyPropertyChangedInvocator]
    private void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion Protected Methods

    #region Public Methods

    public IBiometrics Copy()
    {
        // The copy leaves out BiometricsId and Person and carries only the measurements and the
        // timestamp.
        return new Biometrics
        {
            Weight = Weight,
            Height = Height,
            LegLength = LegLength,
            DateAndTime = DateAndTime
        };
    }

    #endregion Public Methods
}
