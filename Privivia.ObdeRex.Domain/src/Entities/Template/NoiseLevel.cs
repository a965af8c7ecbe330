/*
 * Holds the accepted Min to Max noise band for one Variable within a template, and can reproduce
 * that band under another template.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Interfaces.Template;

namespace Privivia.ObdeRex.Domain.Entities.Template;

[Serializable]
public class NoiseLevel : INoiseLevel
{
    public virtual int NoiseLevelId { get; protected set; }

    public virtual ITemplate Template { get; set; } = null!;

    public virtual Variable Variable { get; set; }

    public virtual double Min { get; set; }

    public virtual double Max { get; set; }

    /// <summary>
    /// NoiseLevelId keeps its default of zero in the copy, so only the template, variable and
    /// bounds carry over.
    /// </summary>
    public virtual INoiseLevel Copy(ITemplate template)
    {
        return new NoiseLevel
        {
            Template = template,
            Variable = Variable,
            Min = Min,
            Max = Max,
        };
    }
}
