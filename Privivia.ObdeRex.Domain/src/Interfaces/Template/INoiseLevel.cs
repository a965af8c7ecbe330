/*
 * Sets a Min and Max noise bound for one variable of a template.
 */
using Privivia.ObdeRex.Domain.Entities.Common;

namespace Privivia.ObdeRex.Domain.Interfaces.Template
{
    public interface INoiseLevel
    {
        public int NoiseLevelId { get; }

        ITemplate Template { get; set; }

        Variable Variable { get; set; }

        double Min { get; set; }

        double Max { get; set; }

        /// <summary>
        /// Copy takes the target template, so the copy can be attached to a template other than the
        /// source.
        /// </summary>
        INoiseLevel Copy(ITemplate template);
    }
}
