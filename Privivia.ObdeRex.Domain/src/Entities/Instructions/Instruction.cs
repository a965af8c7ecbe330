/*
 * Models an exercise instruction as an optional video path plus a list of text and image
 * components, tied to a template. VideoPath, AddComponent and RemoveComponent set Updated, and
 * each component flags its owning instruction itself when it is edited. Copy builds a duplicate
 * for another template and copies each component along with its image bytes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Interfaces.Instructions;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Properties;

namespace Privivia.ObdeRex.Domain.Entities.Instructions
{
    [Serializable]
    public class Instruction : IInstruction, INotifyPropertyChanged
    {
        #region fields

        /// <summary>
        /// Starts as an empty string rather than null, so a new instruction has no video until a
        /// path is set.
        /// </summary>
        private string _videoPath = string.Empty;

        #endregion
        #region Properties

        public virtual int InstructionId { get; set; }

        public virtual ITemplate Template { get; set; }

        public virtual IList<InstructionComponent> Components { get; set; }

        public virtual string VideoPath
        {
            get
            {
                return _videoPath;
            }
            set
            {
                // Assigning the same value returns early, so Updated stays as it was and no
                // PropertyChanged is raised.
                if (_videoPath == value) return;

                _videoPath = value;
                Updated = true;
                NotifyOnPropertyChanged();
            }
        }

        public virtual bool IsEmpty 
        {
            get
            {
                // True only with no components and a video path that is null, empty or whitespace;
                // this requires Components to be set, as the template constructor does.
                if (!Components.Any()) 
                {
                    if (VideoPath == null) 
                    {
                        return true;
                    }
                    else 
                    {
                        if (VideoPath.Trim().IsNullOrEmpty())
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Determines, whether changes were made to the underlying target.
        /// </summary>
        public virtual bool Updated { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves Template and Components null; Components must be assigned before IsEmpty or
        /// AddComponent is used.
        /// </summary>
        public Instruction() { }

        public Instruction(ITemplate template)
        {
            Template = template;
            Components = new List<InstructionComponent>();
        }               

        #endregion

        public virtual void AddComponent(InstructionComponent component)
        {
            // Null components and components whose IsEmpty is true are ignored, so a component
            // needs text or an image before it is added; Updated is set only on an actual add.
            if (component == null || component.IsEmpty)
                return;

            Components.Add(component);
            Updated = true;
        }

        public virtual void RemoveComponent(InstructionComponent component) 
        {
            if (component == null) 
                return;

            if (Components != null && Components.Contains(component)) 
            {
                Components.Remove(component);
                // Dispose clears the component's back-reference, so later edits to it no longer
                // mark this instruction as updated.
                component.Dispose();
                Updated = true;
            }
        }

        public virtual IInstruction Copy(ITemplate template, bool dummy = false)
        {
            // A null template yields null unless dummy is true, in which case the copy gets a null
            // Template.
            if (template == null && !dummy)
                return null;

            // The initializer goes through the VideoPath setter, so a copy whose path differs from
            // the empty default starts with Updated already true.
            var copy = new Instruction(template)
            {
                VideoPath = VideoPath
            };

            if (Components != null && Components.Any())
            {
                foreach (var component in Components)
                {
                    // Each copy points at the new instruction and is added directly, bypassing
                    // AddComponent, so empty components are copied too, in the same order.
                    var componentCopy = component.Copy(copy);
                    copy.Components.Add(componentCopy);
                }
            }

            return copy;
        }

        #region Change Notification

        /// <summary>
        /// Event for establishing change notification.
        /// </summary>
        [field: NonSerialized]
        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise property change event
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
