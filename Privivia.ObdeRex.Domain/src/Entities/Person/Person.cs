/*
 * Holds a test subject's identity, contact details, dominant sides, biometrics and biofeedback
 * settings, and raises PropertyChanged from most setters so bound views refresh. Persistence and
 * test lookups go through the IAppDataManager resolved from IoC on each call, so Save, Delete,
 * SetBiofeedback, UpdateBiofeedback and HasTests all need the container to be set up. Current
 * weight and height use a stored positive value and otherwise fall back to the newest biometrics
 * record. Only the constructor taking a person id creates the lists and a LocalId, and Copy relies
 * on that constructor to clone a person with fresh biometrics copies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Properties;

namespace Privivia.ObdeRex.Domain.Entities.Person
{
    [Serializable]
    public class Person : IPerson, INotifyPropertyChanged
    {
        /// <summary>
        /// Stored weight override; zero or less means none is set, and the CurrentWeight getter
        /// then falls back to the biometrics records.
        /// </summary>
        private double _currentWeight;
        private double _maxVelOn20M;
        /// <summary>
        /// Stored height override, with the same zero-means-fallback rule as the weight field.
        /// </summary>
        private double _currentHeight;
        private string _currentWeightInKg;
        private string _lastName;
        private string _firstName;
        private string _address;
        private string _postalCode;
        private string _place;
        private string _phone;
        private string _email;
        private IBiofeedback _updateFb;
        private ICountry _country;
        private DateTime _birthDate;
        private DominantSide _dominantArm;
        private DominantSide _dominantLeg;
        private bool _selected;
        private bool _hasTests;
        private bool _canSelect;
        private bool _isValid;
        private NamingConvention _namingConvention;

        #region implemented IPerson

        public virtual int PersonId { get; set; }

        public virtual Guid UniversalId { get; set; }

        public virtual long LocalId { get; set; }

        public virtual string FirstName
        {
            get => _firstName;
            set
            {
                // Setters in this class compare first and return on an equal value, so assigning
                // the same value again raises no PropertyChanged.
                if (value == _firstName)
                    return;
                _firstName = value;
                NotifyOnPropertyChanged();
            }
        }

        public virtual string LastName
        {
            get => _lastName;
            set
            {
                if (value == _lastName)
                    return;
                _lastName = value;
                NotifyOnPropertyChanged();
            }
        }

        /// <summary>
        /// Shows Pid when both name parts are null or empty, so a subject entered only by id still
        /// has a label. Otherwise NamingConventionConverter builds the text from this whole object,
        /// which is why changing NamingConvention raises a change for Name.
        /// </summary>
        public virtual string Name
        {
            get
            {
                var n = FirstName + " " + LastName;
                if (FirstName.IsNullOrEmpty() && LastName.IsNullOrEmpty())
                {
                    n = Pid;
                }
                else
                {
                    var nameConverter = new NamingConventionConverter();
                    n = (string) nameConverter.Convert(this, typeof(string), null, global::System.Globalization.CultureInfo.CurrentCulture);
                }
                
                return n;
            }
        }

        /// <summary>
        /// Pid starts as an empty string, and its setter raises no notification, unlike the name
        /// setters.
        /// </summary>
        private string _pid = String.Empty;
        public virtual string Pid 
        { 
            get => _pid;
            set => _pid = value;
        }

        public virtual string Fid { get; set; } = String.Empty;

        public virtual string Supervisor { get; set; }

        public virtual Gender Gender { get; set; }

        public virtual string Address
        {
            get => _address;
            set
            {
                if (value == _address)
                    return;
                _address = value;
                NotifyOnPropertyChanged();
            }
        }

        public virtual string PostalCode
        {
            get => _postalCode;
            set
            {
                if (value == _postalCode)
                    return;
                _postalCode = value;
                NotifyOnPropertyChanged();
            }
        }

        public virtual string Place
        {
            get => _place;
            set
            {
                if (value == _place)
                    return;
                _place = value;
                NotifyOnPropertyChanged();
            }
        }

        public virtual ICountry Country
        {
            get => _country;
            set
            {
                // object.Equals is used for the reference-typed country, so a null on either side
                // is compared without throwing.
                if (Equals(value, _country))
                    return;
                _country = value;
                NotifyOnPropertyChanged();
            }
        }

        public virtual string Phone
        {
            get => _phone;
            set
            {
                if (value == _phone)
                    return;
                _phone = value;
                NotifyOnPropertyChanged();
            }
        }

        public virtual string Email
        {
            get => _email;
            set
            {
                if (value == _email)
                    return;
                _email = value;
                NotifyOnPropertyChanged();
            }
        }

        public virtual DateTime BirthDate
        {
            get => _birthDate;
            set
            {
                if (_birthDate == value) return;
                _birthDate = value;
                NotifyOnPropertyChanged();
            }
        }

        /// <summary>
        /// Formatted with the current culture's short date pattern on every read.
        /// </summary>
        public virtual string BirthDateGui => BirthDate.ToShortDateString();

        public virtual bool Active { get; set; }

        public virtual string Note { get; set; }

        public virtual bool Sprint { get; set; }

        public virtual double MaxVelOn20M
        {
            get => _maxVelOn20M;
            set
            {
                if (_maxVelOn20M == value)
                    return;
                _maxVelOn20M = value;
                NotifyOnPropertyChanged();
            }
        }

        public virtual bool WebUser { get; set; }

        public virtual DominantSide DominantArm
        {
            get => _dominantArm;
            set
            {
                if (_dominantArm == value)
                    return;
                _dominantArm = value;
                NotifyOnPropertyChanged();
            }
        }

        public virtual DominantSide DominantLeg
        {
            get => _dominantLeg;
            set
            {
                if (_dominantLeg == value)
                    return;
                _dominantLeg = value;
                NotifyOnPropertyChanged();
            }
        }

        public virtual bool HasTests
        {
            // Each read queries the data manager for tests filtered by person and this PersonId,
            // so the result is never cached.
            get => IoC.Get<IAppDataManager>().HasAnyTests(Selections.Person, 0, PersonId);
            set
            {
                // The assigned value is discarded; setting only raises PropertyChanged so that
                // bindings read the getter again.
                NotifyOnPropertyChanged();
            }
        }

        public virtual bool BiometricsAvailable => Biometrics.Count > 0;

        public virtual int Age
        {
            get
            {
                var today = DateTime.Now;
                // Year difference, lowered by one while this year's birthday is still ahead. For a
                // birthday on day 20 of month 5, on day 19 of month 5 the result is reduced by
                // one, and from day 20 on it stands. Uses local time.
                var age = today.Year - BirthDate.Year;
                if (today.Month < BirthDate.Month || (today.Month == BirthDate.Month && today.Day < BirthDate.Day))
                    --age;
                return age;
            }
        }

        public virtual bool Selected
        {
            get => _selected;
            set
            {
                // There is no equality check here, so every assignment notifies, even with the
                // same value.
                _selected = value;
                NotifyOnPropertyChanged();
            }
        }

        public virtual IList<IBiometrics> Biometrics { set; get; }

        public virtual IList<IBiofeedback> Biofeedbacks { set; get; }

        public virtual IList<IInjury> Injuries { set; get; }

        public virtual IList<ISport> Sports { set; get; }

        public virtual IList<IGroup> Groups { set; get; } = new List<IGroup>();
        
        public virtual IList<IEmgNormalization> Normalizations { get; set; }

        public virtual IList<IUnit> LinkedUnits { get; set; }

        public virtual double CurrentWeight
        {
            get
            {
                // A positive stored value wins. Otherwise the weight of the biometrics record with
                // the latest DateAndTime is used, and 0 is returned when there is no record or
                // that weight is null.
                if (_currentWeight > 0) return _currentWeight;

                if (Biometrics != null && Biometrics.Any())
                {
                    var weight = Biometrics.OrderBy(t => t.DateAndTime).Last().Weight;
                    if (weight != null) return weight.Value;
                }
                return 0;
            }
            set
            {
                // Setting 0 clears the override, so the getter falls back to the biometrics
                // records. The text form is kept in step: 735.75 divided by 9.81 and formatted to
                // one decimal gives "75.0".
                _currentWeight = value;
                CurrentWeightInKg = (value / 9.81f).ToString("F1");
                NotifyOnPropertyChanged();
            }
        }

        /// <summary>
        /// Text only; it is set from the CurrentWeight setter and from Initialize, and nothing else
        /// derives it.
        /// </summary>
        public virtual string CurrentWeightInKg
        {
            set
            {
                _currentWeightInKg = value;
                NotifyOnPropertyChanged();
            }
            get => _currentWeightInKg;
        }

        public virtual double CurrentHeight
        {
            get
            {
                // Same fallback as CurrentWeight, reading Height from the newest biometrics
                // record.
                if (_currentHeight > 0)
                    return _currentHeight;
                
                if (Biometrics != null && Biometrics.Any())
                {
                    var height = Biometrics.OrderBy(t => t.DateAndTime).Last().Height;
                    if (height != null) return height.Value;
                }
                return 0;
            }
            set
            {
                // Unlike the weight setter, this one raises no PropertyChanged.
                _currentHeight = value;
            }
        }

        public virtual bool Removed { get; set; }


        public virtual bool CanSelect
        {
            get => _canSelect;
            set
            {
                if (_canSelect == value) return;
                _canSelect = value;
                NotifyOnPropertyChanged();
            }
        }

        public virtual bool IsValid
        {
            get => _isValid;
            set
            {
                if (_isValid == value) return;
                _isValid = value;
                NotifyOnPropertyChanged();
            }
        }

        public virtual NamingConvention NamingConvention
        {
            get => _namingConvention;
            set
            {
                if (_namingConvention == value)
                    return;
                _namingConvention = value;
                // Raises a change for Name rather than for this property, because the text of Name
                // depends on the convention.
                NotifyOnPropertyChanged("Name");
            }
        }
        #endregion

        #region fields

        /// <summary>
        /// Serializes SetBiofeedback calls, so replacing an entry and persisting happen as one step
        /// per caller.
        /// </summary>
        private readonly object locker = new object();

        #endregion

        #region constructors

        /// <summary>
        /// Leaves every list except Groups null and LocalId at 0. A plain new Person() binds here
        /// rather than to the constructor with the optional argument.
        /// </summary>
        public Person()
        {
        }

        /// <summary>
        /// Creates all lists, marks the person active, sets the weight text to "0" and takes
        /// LocalId from the current tick count.
        /// </summary>
        public Person(int personId = 0)
        {
            PersonId = personId;
            Initialize();
        }

        #endregion

        #region public methods

        private void Initialize()
        {
            Biometrics = new List<IBiometrics>();
            Biofeedbacks = new List<IBiofeedback>();
            Sports = new List<ISport>();
            Groups = new List<IGroup>();
            Injuries = new List<IInjury>();
            Normalizations = new List<IEmgNormalization>();
            LinkedUnits = new List<IUnit>();
            Active = true;
            CurrentWeightInKg = "0";
            LocalId = DateTime.Now.Ticks;
        }
        
        /// <summary>
        /// Save and Delete both hand this object to the data manager resolved from IoC at call
        /// time.
        /// </summary>
        public virtual void Save()
        {
            IoC.Get<IAppDataManager>().Persist(this);
        }

        public virtual void Delete()
        {
            IoC.Get<IAppDataManager>().Delete(this);
        }

        /// <summary>
        /// Under the lock, a feedback that is not already in the list is assigned to this person
        /// and replaces any entry with the same FeedbackVar and TemplateId, so this method adds at
        /// most one entry per variable and template. The whole person is persisted even when fb was
        /// already present.
        /// </summary>
        public virtual void SetBiofeedback(IBiofeedback fb)
        {
            try
            {
                lock (locker)
                {
                    if (!Biofeedbacks.Contains(fb))
                    {
                        fb.Person = this;
                        var match = Biofeedbacks.FirstOrDefault(t => t.FeedbackVar == fb.FeedbackVar && t.TemplateId == fb.TemplateId);
                        if (match != null)
                            Biofeedbacks.Remove(match);
                        Biofeedbacks.Add(fb);
                    }
                    IoC.Get<IAppDataManager>().Persist(this);
                }
            }
            finally
            {
                // Exceptions from the list update or the persist are passed on to the caller, and
                // _updateFb is cleared either way.
                _updateFb = null;
            }
        }

        /// <summary>
        /// Returns the first entry that matches both the variable and the template id, or null when
        /// nothing matches or the list is empty.
        /// </summary>
        public virtual IBiofeedback GetBiofeedback(Entities.Common.Variable variable, int templateId)
        {
            IBiofeedback fb = null;
            if (Biofeedbacks.Any())
                fb=
                    Biofeedbacks.FirstOrDefault(t => t.FeedbackVar == variable &&
                                                     t.TemplateId == templateId);
            return fb;
        }

        /// <summary>
        /// Persists the whole person through the data manager.
        /// </summary>
        public virtual void UpdateBiofeedback(IBiofeedback fb)
        {
            IoC.Get<IAppDataManager>().Persist(this);
        }

        public virtual void UpdateMaxVelOn20(Button button, double newValue)
        {
        }

        /// <summary>
        /// Raises a change for MaxVelOn20M without changing it, so bindings read the value again.
        /// </summary>
        public virtual void Notify()
        {
            NotifyOnPropertyChanged("MaxVelOn20M");
        }

        /// <summary>
        /// Builds the copy through new Person(0), so its lists exist. PersonId stays 0, while
        /// LocalId and UniversalId come from the source. CurrentHeight and CurrentWeight copy the
        /// getter results, so a value taken from biometrics becomes a stored override on the copy.
        /// Of the lists, only Biometrics is carried over, with each record copied and pointed at
        /// the new person.
        /// </summary>
        public virtual IPerson Copy()
        {
            var p = new Person(0)
            {
                FirstName = FirstName,
                LastName = LastName,
                BirthDate = BirthDate,
                Gender = Gender,
                Pid = Pid,
                Fid = Fid,
                Address = Address,
                PostalCode = PostalCode,
                Place = Place,
                Country = Country,
                Email = Email,
                Phone = Phone,
                CurrentHeight = CurrentHeight,
                CurrentWeight = CurrentWeight,
                MaxVelOn20M = MaxVelOn20M,
                Sprint = Sprint,
                Supervisor = Supervisor,
                UniversalId = UniversalId,
                WebUser = WebUser,
                Active = Active,
                Note = Note,
                LocalId = LocalId
            };

            foreach (var m in Biometrics)
            {
                var b = m.Copy();
                b.Person = p;
                p.Biometrics.Add(b);
            }

            return p;
        }
        #endregion

        #region protected methods

        /// <summary>
        /// When no name is passed, CallerMemberName supplies the name of the calling property.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged([global::System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// The field:NonSerialized target keeps the delegate list, and so its subscribers, out of
        /// binary serialization.
        /// </summary>
        [field:NonSerialized]
        public virtual event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
