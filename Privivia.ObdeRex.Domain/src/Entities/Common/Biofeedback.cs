/*
 * Holds a biofeedback training target for a person: a measured variable, a reference value and a
 * percentage of it that sets the goal. Setting FeedbackVar chooses how many decimals the target
 * uses. Changes to FeedbackValue or FeedbackPercent also raise PropertyChanged for FeedbackTarget,
 * which is worked out on each read. VariableUnit comes from VariableMethods.GetVariableUnit, while
 * VariableText is built from the enum name.
 */
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Properties;
using Privivia.ObdeRex.Domain.Services.Tools;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Privivia.ObdeRex.Domain.Entities.Common;

[Serializable]
public class Biofeedback : IBiofeedback
{
    #region Private fields

    private IPerson _person;

    private Variable _feedbackVar;

    private float _feedbackValue;

    private int _feedbackPercent;

    private int _valueDecimals;

    private DateTime _lastUsed;

    #endregion Private fields

    #region Public Constructors

    public Biofeedback()
    {
        // Starts at 100 percent, so the target equals the reference value until the percentage is
        // changed.
        _feedbackPercent = 100;
    }

    #endregion Public Constructors

    #region Public Events

    [field: NonSerialized]
    [field: NoEntity]
    public virtual event PropertyChangedEventHandler PropertyChanged;

    #endregion Public Events

    #region Public Properties

    public virtual int BiofeedbackId { get; set; }

    public virtual IPerson Person
    {
        get => _person;
        set
        {
            if (_person == value) return;
            _person = value;
            NotifyOnPropertyChanged();
        }
    }

    public virtual int TemplateId { get; set; }

    public virtual Variable FeedbackVar
    {
        get => _feedbackVar;
        set
        {
            if (_feedbackVar == value) return;
            _feedbackVar = value;
            NotifyOnPropertyChanged();
            // A variable with no case in UpdateValueDecimals keeps the decimals set before it.
            UpdateValueDecimals(value);
        }
    }

    public virtual float FeedbackValue
    {
        get => _feedbackValue;
        set
        {
            // Compares floats exactly; assigning an equal value raises no notification.
            if (FeedbackValue == value) return;

            _feedbackValue = value;
            NotifyOnPropertyChanged();
            NotifyOnPropertyChanged(nameof(FeedbackTarget));
        }
    }

    public virtual int FeedbackPercent
    {
        get => _feedbackPercent;
        set
        {
            if (_feedbackPercent == value) return;

            _feedbackPercent = value;
            NotifyOnPropertyChanged();
            NotifyOnPropertyChanged(nameof(FeedbackTarget));
        }
    }

    public virtual float ExternalLoad { get; set; }

    /// <summary>
    /// Raises no PropertyChanged, unlike most other properties here.
    /// </summary>
    public virtual DateTime LastUsed
    {
        get => _lastUsed;
        set => _lastUsed = value;
    }

    public virtual bool SelectMax { get; set; }

    public virtual float FeedbackTarget
    {
        // Value 1.234 at 90 percent with 2 decimals gives 1.1106, which rounds to 1.11.
        // ValueDecimals must stay within Math.Round's range of 0 to 15, or this getter throws.
        get { return (float)Math.Round(FeedbackValue * FeedbackPercent / 100f, ValueDecimals); }
    }

    public virtual string VariableText
    {
        get
        {
            var variableText = "";

            if (FeedbackVar == Variable.ConcentricPowerAverage)
            {
                variableText = "Concentric average power";
            }
            else
            {
                // Puts a space before every capital letter and trims, so "JumpHeight" reads "Jump
                // Height" and "HcIndex" reads "Hc Index".
                variableText = Regex.Replace(FeedbackVar.ToString(), "([A-Z])", " $1", RegexOptions.Compiled).Trim();
            }

            return variableText;
        }
    }

    public virtual string VariableUnit => VariableMethods.GetVariableUnit(FeedbackVar);

    public virtual int ValueDecimals
    {
        get => _valueDecimals;
        set
        {
            // There is no equality check, so every assignment raises PropertyChanged.
            _valueDecimals = value;
            NotifyOnPropertyChanged();
        }
    }

    #endregion Public Properties

    #region Private Methods

    private void UpdateValueDecimals(Variable value)
    {
        switch (value)
        {
            case Variable.ConcentricAveragePower:
                ValueDecimals = 0;
                break;

            case Variable.ConcentricVelocityAverage:
                ValueDecimals = 2;
                break;

            case Variable.JumpHeight:
                ValueDecimals = 1;
                break;

            case Variable.HcIndex:
                ValueDecimals = 2;
                break;
        }
    }

    #endregion Private Methods

    #region Public Methods

    public void Reset()
    {
        // Goes through the properties, so PropertyChanged is raised and bound views show the new
        // target. The percentage returns to the constructor's 100.
        FeedbackValue = 0;
        FeedbackPercent = 100;
    }

    #endregion Public Methods

    #region Protected Methods

    [NotifyPropertyChangedInvocator]
    protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion Protected Methods
}
