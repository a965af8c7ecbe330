/*
 * Records an injury for a person: title, body side, description, dates of injury and treatment,
 * how and while doing what it happened, and whether it was treated. The text, date, Treated and
 * IsSelected setters raise PropertyChanged with their own property name on every assignment,
 * whether or not the value changed. Side, Code, Person, InjuryOccasion and InjuryCause change
 * without any notification.
 */
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Properties;
using System;
using System.ComponentModel;

namespace Privivia.ObdeRex.Domain.Entities.Common;

[Serializable]
public class Injury : IInjury
{
    #region Private fields

    private string _injuryTitle;

    private string _description;

    private bool _treated;

    private bool _isSelected;

    /// <summary>
    /// The three dates hold DateTime.MinValue until assigned, because DateTime cannot be null.
    /// </summary>
    private DateTime _injuryDate;

    private DateTime _treatmentStart;

    private DateTime _treatmentEnd;

    #endregion Private fields

    #region Public Properties

    public int InjuryId { get; set; }
    public string InjuryTitle
    {
        get => _injuryTitle;
        set
        {
            _injuryTitle = value;
            NotifyOnPropertyChanged(nameof(InjuryTitle));
        }
    }

    public BodySide Side { get; set; }

    public string Description
    {
        get => _description;
        set
        {
            _description = value;
            NotifyOnPropertyChanged(nameof(Description));
        }
    }

    public DateTime InjuryDate
    {
        get => _injuryDate;
        set
        {
            _injuryDate = value;
            NotifyOnPropertyChanged(nameof(InjuryDate));
        }
    }

    public DateTime TreatmentStart
    {
        get => _treatmentStart;
        set
        {
            _treatmentStart = value;
            NotifyOnPropertyChanged(nameof(TreatmentStart));
        }
    }

    public DateTime TreatmentEnd
    {
        get => _treatmentEnd;
        set
        {
            _treatmentEnd = value;
            NotifyOnPropertyChanged(nameof(TreatmentEnd));
        }
    }

    public string Code { get; set; }

    public IPerson Person { get; set; }

    public HowInjured InjuryOccasion { get; set; }

    public InjuredDoing InjuryCause { get; set; }

    public bool Treated
    {
        get => _treated;
        set
        {
            _treated = value;
            NotifyOnPropertyChanged(nameof(Treated));
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            _isSelected = value;
            NotifyOnPropertyChanged(nameof(IsSelected));
        }
    }

    #endregion Public Properties

    #region Public Events

    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void NotifyOnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion Public Events
}
