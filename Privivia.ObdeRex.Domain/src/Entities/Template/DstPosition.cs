/*
 * Holds one distal shank position value measured for a person within a template, with a database
 * id that only the class or its subclasses can set.
 */
using System;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Template;

namespace Privivia.ObdeRex.Domain.Entities.Template{
   /// <summary>
   /// Represents a distal shank position for a person in a template.
   /// </summary>
   [Serializable]
   public class DstPosition : IDisposable{
      /// <summary>
      /// The value of a measurement done.
      /// </summary>
      public float PositionValue { get; set; }

      /// <summary>
      /// The ID of a distal shank position done.
      /// </summary>
      public virtual int DstPositionId { get; protected set; }

      /// <summary>
      /// The measured person.
      /// </summary>
      public IPerson Person { get; set; }

      /// <summary>
      /// The template in which a measurement is taken.
      /// </summary>
      public ITemplate Template { get; set; }

      /// <summary>
      /// Class constructor.
      /// </summary>
      public DstPosition(){
      }

      /// <summary>
      /// Class constructor.
      /// </summary>
      /// <param name="person">The measured person.</param>
      /// <param name="template">Template in which a measurement is taken.</param>
      public DstPosition(IPerson person, ITemplate template){
         // PositionValue stays at 0 until it is assigned.
         Person = person;
         Template = template;
      }

      /// <summary>
      /// Performs an object disposal.
      /// </summary>
      public void Dispose(){
         // Disposal only clears the two references. PositionValue and DstPositionId are untouched,
         // and the object can be reused by setting new references.
         Person = null;
         Template = null;
      }
   }
}
