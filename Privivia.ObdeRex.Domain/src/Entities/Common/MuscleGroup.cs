/*
 * A named group of muscles. The Muscles list is not created here, so it is null until assigned.
 */
using Privivia.ObdeRex.Domain.Interfaces.Common;
using System;
using System.Collections.Generic;

namespace Privivia.ObdeRex.Domain.Entities.Common;

[Serializable]
public class MuscleGroup : IMuscleGroup
{
    #region Public Properties

    public virtual int MuscleGroupId { get; set; }

    public virtual string Name { get; set; }

    public virtual IList<IMuscle> Muscles { get; set; }

    #endregion Public Properties
}
