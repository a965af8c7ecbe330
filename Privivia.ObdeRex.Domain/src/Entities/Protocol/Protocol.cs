/*
 * Defines the protocol entities, whose setters raise PropertyChanged so bound views refresh. A
 * protocol owns steps and groups and tracks who opened it, and its LastUsed drives a display
 * string. A group's translated name is announced again whenever the shared localization culture
 * changes. Events are excluded from serialization so their listeners are not carried along.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Properties;
using Privivia.ObdeRex.Domain.Services.Tools;

namespace Privivia.ObdeRex.Domain.Entities.Protocol
{
    [Serializable]
    public class Protocol : IProtocol, INotifyPropertyChanged
    {
        private bool _hasTests;

        /// <summary>
        /// NonSerialized on the backing field keeps subscribed listeners out of the serialized
        /// graph; the other two events use the same rule.
        /// </summary>
        [field:NonSerialized]
        public virtual event PropertyChangedEventHandler PropertyChanged;

        public virtual int ProtocolId { get; set; }

        public virtual bool System { get; set; }

        public virtual string Name { get; set; }

        public virtual string Description { get; set; }

        private DateTime _lastUsed { get; set; }
        public virtual DateTime LastUsed
        {
            get => _lastUsed;
            set
            {
                _lastUsed = value; 
                NotifyOnPropertyChanged();
                // LastUsedGui has no setter, so it is announced here for bindings to re-read.
                NotifyOnPropertyChanged(nameof(LastUsedGui));
            }
        }

        public virtual string LastUsedGui
        {
            get
            {
                string lastUsed = "Never";

                // The default DateTime stands for a protocol never used and shows as Never; any
                // other value shows as a culture-dependent short date.
                DateTime never = new(1, 1, 1, 0, 0, 0);

                if (LastUsed != never)
                    lastUsed = LastUsed.ToShortDateString();

                return lastUsed;
            }
        }

        public virtual bool AllowReordering { get; set; }

        public virtual bool Active { get; set; }

        public virtual bool Hidden { get; set; }

        public virtual bool Proprietary { get; set; }

        public virtual IList<IProtocolStep> Steps { get; set; }

        public virtual IList<IProtocolGroup> ProtocolGroups { get; set; }

        public virtual IList<IPersonProtocol> OpenedBy { get; set; }

        public virtual IProtocolStep CurrentStep { get; set; }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public virtual bool HasTests
        {
            get => _hasTests;
            set
            {
                _hasTests = value;
                NotifyOnPropertyChanged();
            }
        }

        public virtual bool Removed { get; set; }

        /// <summary>
        /// Lists start empty so a new protocol can take steps, groups and openers without null
        /// checks.
        /// </summary>
        public Protocol()
        {
            OpenedBy = new List<IPersonProtocol>();
            Steps = new List<IProtocolStep>();
            ProtocolGroups = new List<IProtocolGroup>();
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument; the null-conditional invoke skips raising when nobody listens.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Notify()
        {
            // Passes the class name, not a member name, as the changed property.
            NotifyOnPropertyChanged(nameof(Protocol));
        }

        /// <summary>
        /// Copies only the scalar fields. The result's Steps, ProtocolGroups and OpenedBy are the
        /// empty lists its constructor made, and CurrentStep and Removed are left at their
        /// defaults.
        /// </summary>
        public virtual IProtocol Copy(bool withGroup = true, bool withSteps = true, bool withOpenedBy = true)
        {
            return new Protocol
            {
                ProtocolId = ProtocolId,
                System = System,
                Name = Name,
                Description = Description,
                LastUsed = LastUsed,
                AllowReordering = AllowReordering,
                Active = Active,
                Hidden = Hidden,
                Proprietary = Proprietary,
                HasTests = HasTests
            };
        }
    }

    [Serializable]
    public class ProtocolGroup : IProtocolGroup, INotifyPropertyChanged
    {
        private string _name;
        private string _description;
        private bool _visible;

        [field:NonSerialized]
        public virtual event PropertyChangedEventHandler PropertyChanged;

        public virtual int ProtocolGroupId { get; protected set; }

        public virtual string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyOnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns the raw name when translation is off. Name's setter does not announce this
        /// property, so bindings see a new translation only on a culture change.
        /// </summary>
        public virtual string NameTranslated
        {
            get
            {
                if (!CanTranslateName)
                    return _name;
                return Translation.TranslateString(_name);
            }
        }

        public virtual string Description
        {
            get => _description;
            set
            {
                _description = value;
                NotifyOnPropertyChanged();
            }
        }

        public virtual bool Active { get; set; }

        public virtual bool System { get; set; }

        public virtual DateTime CreationDate { get; set; }

        public virtual IList<IProtocol> Protocols { get; set; }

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

        public virtual bool CanTranslateName { get; set; }

        /// <summary>
        /// New groups start visible, stamped with the local creation time and a fresh
        /// SequenceNumber. The handler on the shared localization instance announces NameTranslated
        /// again when Culture changes.
        /// </summary>
        public ProtocolGroup()
        {
            Visible = true;
            CreationDate = DateTime.Now;
            SequenceNumber = Guid.NewGuid();
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.AddWeakPropertyChanged(this, (group, args) =>
            {
                if (args.PropertyName == "Culture")
                {
                    group.NotifyOnPropertyChanged(nameof(NameTranslated));
                }
            });
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    [Serializable]
    public class ProtocolStep : INotifyPropertyChanged, IProtocolStep
    {
        private int _position;
        private string _name;

        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual int ProtocolStepId { get; set; }

        public int Position
        {
            get => _position;
            set
            {
                _position = value;
                NotifyOnPropertyChanged();
            }
        }

        public bool Hidden { get; set; }

        public IProtocolStepType ProtocolStepType { get; set; }

        public IProtocol Protocol { get; set; }

        /// <summary>
        /// Setting the name also raises PropertyChanged for Position, so views bound to the
        /// position refresh with it.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyOnPropertyChanged();
                NotifyOnPropertyChanged(nameof(Position));
            }
        }

        public string SubName { get; set; }

        public string Description { get; set; }

        public IList<TestParameter> Parameters { get; set; }

        /// <summary>
        /// Null by default; subclasses may override it and Initialize, which does nothing here.
        /// </summary>
        public virtual string ViewModelName => null;

        /// <summary>
        /// Lets subclasses fix their step type at construction; the public constructor leaves it
        /// unset.
        /// </summary>
        protected ProtocolStep(ProtocolStepType protocolStepType)
        {
            ProtocolStepType = protocolStepType;
        }

        public ProtocolStep(){}

        public virtual void Initialize(){}

        /// <summary>
        /// Raises PropertyChanged for the given name, e.g. "TestAdded" when a test moves to this step.
        /// </summary>
        public virtual void Notify(string propertyName) => NotifyOnPropertyChanged(propertyName);

        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A plain record that steps reference through ProtocolStepType.
    /// </summary>
    [Serializable]
    public class ProtocolStepType : IProtocolStepType
    {
        public int ProtocolStepTypeId { get; set; }

        public string Name { get; set; }

        public string TypeName {get; set;}
    }
}
