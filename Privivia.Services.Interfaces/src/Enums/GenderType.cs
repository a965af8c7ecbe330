/*
 * Lists the two gender values with localized display names from PriviviaSharedResource; numbering
 * starts at 1, so value 0 matches neither.
 */
using System.ComponentModel.DataAnnotations;
using Privivia.Resources;

namespace Privivia.Services.Interfaces.Enums
{
    public enum GenderType
    {
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Male)]
        Male = 1,

        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Female)]
        Female = 2

    }
}
