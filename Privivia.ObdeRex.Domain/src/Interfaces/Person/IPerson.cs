/*
 * Defines the contract for a tested person: identity, contact data, birth date, dominant sides,
 * and the lists of biometrics, biofeedback settings, injuries, sports, groups, EMG normalizations
 * and linked units that belong to them. It extends INotifyPropertyChanged, so WPF views bound to a
 * person can follow its changes. It also carries view state such as Selected and CanSelect. Name,
 * BirthDateGui, BiometricsAvailable and Age have only getters, so their values come from the
 * implementation and cannot be set through this contract.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Interfaces.Person
{
    public interface IPerson : INotifyPropertyChanged
    {
        /// <summary>
        /// A person has three identifiers: an int PersonId, a Guid UniversalId and a long LocalId.
        /// IAppDataManager.GetPerson accepts both an int id and a Guid.
        /// </summary>
        int PersonId { get; set; }

        Guid UniversalId { get; set; }
        long LocalId { get; set; }

        string FirstName { get; set; }
        string LastName { get; set; }
        string Name { get; }
        string Pid { get; set; }
        string Fid { get; set; }
        Gender Gender { get; set; }
        string Address { get; set; }
        string PostalCode { get; set; }
        string Place { get; set; }
        ICountry Country { get; set; }
        string Phone { get; set; }
        string Email { get; set; }
        DateTime BirthDate { get; set; }
        string BirthDateGui { get; }
        bool Active { get; set; }

        string Note { get; set; }

        bool Sprint { get; set; }

        bool WebUser { get; set; }

        DominantSide DominantArm { get; set; }

        DominantSide DominantLeg { get; set; }
        /// <summary>
        /// HasTests is settable here, while IAppDataManager.HasAnyTests also answers the same kind
        /// of question.
        /// </summary>
        bool HasTests { get; set; }

        bool BiometricsAvailable { get; }

        int Age { get; }

        bool Selected { get; set; }

        IList<IBiometrics> Biometrics { get; set; }

        IList<IBiofeedback> Biofeedbacks { get; set; }

        IList<IInjury> Injuries { get; set; }

        IList<ISport> Sports { get; set; }

        IList<IGroup> Groups { get; set; }

        IList<IEmgNormalization> Normalizations { get; set; }

        IList<IUnit> LinkedUnits { get; set; }

        double CurrentWeight { get; set; }

        string CurrentWeightInKg { get; set; }

        double CurrentHeight { get; set; }

        bool Removed { get; set; }

        double MaxVelOn20M { get; set; }

        bool CanSelect { get; set; }

        bool IsValid { get; set; }

        NamingConvention NamingConvention { get; set; }

        void SetBiofeedback(IBiofeedback fb);

        IBiofeedback GetBiofeedback(Variable variable, int templateId);

        void UpdateBiofeedback(IBiofeedback fb);
        /// <summary>
        /// This method takes a WPF Button, which ties this domain contract to
        /// System.Windows.Controls.
        /// </summary>
        void UpdateMaxVelOn20(Button button, double newValue);

        void Notify();
        IPerson Copy();
    }
}
