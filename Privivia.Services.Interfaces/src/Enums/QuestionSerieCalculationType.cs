/*
 * Selects how a question series is combined: not at all, by mean or by total; None is 0, so an
 * unset value means no calculation.
 */
using System.ComponentModel.DataAnnotations;
using Privivia.Resources;

namespace Privivia.Services.Interfaces.Enums
{
    public enum QuestionSerieCalculationType
    {
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.None)]
        None = 0,

        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Mean)]
        Mean = 1,

        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Sum)]
        Total = 2
    }
}
