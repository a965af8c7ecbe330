/*
 * Contract for a template's instruction, holding a list of components and a video path, with add
 * and remove helpers, an IsEmpty check, an Updated flag, change notification and Copy onto a given
 * template.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Entities.Instructions;
using Privivia.ObdeRex.Domain.Interfaces.Template;

namespace Privivia.ObdeRex.Domain.Interfaces.Instructions
{
    public interface IInstruction
    {
        event PropertyChangedEventHandler PropertyChanged;

        int InstructionId { get; set; }
        ITemplate Template { get; set; }

        /// <summary>
        /// Components has a setter as well as AddComponent and RemoveComponent, so code can replace
        /// the list directly.
        /// </summary>
        IList<InstructionComponent> Components { get; set; }
        
        string VideoPath { get; set; }

        bool IsEmpty { get; }
        bool Updated { get; set; }

        void AddComponent(InstructionComponent component);
        void RemoveComponent(InstructionComponent component);
        /// <summary>
        /// A call with only the template passes dummy as false.
        /// </summary>
        IInstruction Copy(ITemplate template, bool dummy = false);
    }
}
