/*
 * Sport activity levels with localized display names, numbered 0 to 6 without gaps, in declaration
 * order.
 */
using System.ComponentModel.DataAnnotations;
using Privivia.Resources;

namespace Privivia.Services.Interfaces.Enums
{
    public enum SportType
    {
        
        /// <summary>
        /// NotActive is 0, so an unassigned SportType field or default(SportType) reads as
        /// NotActive, not as an undefined value; changing these numbers changes the meaning of any
        /// integer already stored or compared.
        /// </summary>
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.NotActive)]
        NotActive  = 0,
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Regional)]
        Regional = 1,
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.National)]
        National = 2,
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Professional)]
        Professional = 3,
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Recreational)]
        Recreational = 4,
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Junior)]
        Junior = 5,
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.International)]
        International = 6
    }
}
