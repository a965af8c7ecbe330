/*
 * A named group of people with members, flags and identifiers. Only Name and Visible raise
 * PropertyChanged when set.
 */
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Privivia.ObdeRex.Domain.Entities.Common;

[Serializable]
public class Group : IGroup
{
    #region Private fields

    private string _name;

    private bool _visible;

    #endregion Private fields

    #region Public Constructors

    public Group()
    {
        // A new group starts visible with an empty member list, so members can be added without a
        // null check.
        Visible = true;
        // Each construction draws a fresh Guid, so groups built separately get different
        // SequenceNumber values. UniversalId is not set here and stays Guid.Empty until assigned.
        SequenceNumber = Guid.NewGuid();
        Members = new List<IPerson>();
    }

    #endregion Public Constructors

    #region Public Events

    [field: NonSerialized]
    public virtual event PropertyChangedEventHandler PropertyChanged;

    #endregion Public Events

    #region Public Properties

    public virtual int GroupId { get; set; }

    public virtual string Name
    {
        get => _name;
        set
        {
            // Raises PropertyChanged on every assignment, even when the name is unchanged.
            _name = value;
            NotifyOnPropertyChanged();
        }
    }

    public virtual string Description { get; set; }

    public virtual bool System { get; set; }

    public virtual bool Active { get; set; }

    public virtual IList<IPerson> Members { get; set; }

    public virtual Guid UniversalId { get; set; }

    public virtual bool Removed { get; set; }

    public virtual bool Visible
    {
        get => _visible;
        set
        {
            _visible = value;
            NotifyOnPropertyChanged();
        }
    }

    public virtual Guid SequenceNumber { get; set; }

    #endregion Public Properties

    #region Protected Methods

    [NotifyPropertyChangedInvocator]
    protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion Protected Methods
}
