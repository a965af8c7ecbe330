/*
 * Records one EMG normalization for a person and muscle: when it was done, its result as a double
 * (NormValue) and as an int (Mvc), and the muscle name as a separate string. The class keeps no
 * link between the two result fields or between MuscleName and Muscle, so each must be set on its
 * own.
 */
using System;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Template;

namespace Privivia.ObdeRex.Domain.Entities.Template
{
   /// <summary>
   /// An entity class representing EMG normalization done for a pair person/muscle.
   /// </summary>
   [Serializable]
   public class EmgNormalization : IEmgNormalization
   {
      /// <summary>
      /// The EMG normalization ID.
      /// </summary>
      public int EmgNormalizationId { get; set; }

      /// <summary>
      /// The normalized person.
      /// </summary>
      public IPerson Person { get; set; }

      /// <summary>
      /// The normalized muscle.
      /// </summary>
      public IMuscle Muscle { get; set; }

      /// <summary>
      /// The date/time of normalization.
      /// </summary>
      public DateTime DateAndTime { get; set; }
      
      /// <summary>
      /// The result of the normalization (MVC value).
      /// </summary>
      public double NormValue { get; set; }

      /// <summary>
      /// The result of the normalization (Mvc value)
      /// </summary>
      public int Mvc { get; set; }

      /// <summary>
      /// The normalized muscle name.
      /// </summary>
      public string MuscleName { get; set; }
        
      /// <summary>
      /// The EMG Normalization constructor.
      /// </summary>
      public EmgNormalization()
      {
         // This matches the default a double already has, so a new instance reads 0.0 until a
         // normalization result is stored.
         NormValue = 0.0;
      }
   }
}
