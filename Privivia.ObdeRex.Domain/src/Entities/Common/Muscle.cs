/*
 * A muscle record with its body side, X and Y coordinates, muscle group and a list of
 * IEmgNormalization entries. The list is not created here and stays null until assigned.
 */
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using System;
using System.Collections.Generic;

namespace Privivia.ObdeRex.Domain.Entities.Common;

[Serializable]
public class Muscle : IMuscle
{
    #region Public Properties

    public int MuscleId { get; set; }

    public string Name { get; set; }

    public BodySide Side { get; set; }

    public double XCoordinate { get; set; }

    public double YCoordinate { get; set; }

    public IMuscleGroup MuscleGroup { get; set; }

    public virtual IList<IEmgNormalization> Normalizations { get; set; }

    #endregion Public Properties
}
