/*
 * Records a named template property with an integer enabled value and an affiliation. It is built
 * either empty or from a property info, and can be copied onto another template.
 */
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports;
using Privivia.ObdeRex.Domain.Interfaces.Template;

namespace Privivia.ObdeRex.Domain.Entities.Template;

[Serializable]
public class PropertyOfInterest
{
    public virtual int Id { get; set; }

    public virtual string? Name { get; set; }

    public virtual int IsEnabled { get; set; }

    public virtual PropertyAffiliation Affiliation { get; set; }

    public virtual ITemplate Template { get; set; } = null!;

    public PropertyOfInterest()
    {
    }

    /// <summary>
    /// Affiliation and Template stay unset here. IsEnabled takes whatever GetFlags returns.
    /// </summary>
    public PropertyOfInterest(MlPropertyInfo mlPropInfo)
    {
        Name = mlPropInfo.PropName;
        IsEnabled = mlPropInfo.GetFlags();
    }

    /// <summary>
    /// Id is not carried over and stays zero in the copy.
    /// </summary>
    public PropertyOfInterest Copy(ITemplate template)
    {
        return new PropertyOfInterest
        {
            Template = template,
            Name = Name,
            IsEnabled = IsEnabled,
            Affiliation = Affiliation,
        };
    }
}
