/*
 * Units of measure with localized display names; numbering starts at 1, so the default value 0 is
 * no named unit.
 */
using System.ComponentModel.DataAnnotations;
using Privivia.Resources;

namespace Privivia.Services.Interfaces.Enums
{
    public enum UnitType
    {
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Meter)]
        Meter = 1,
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Second)]
        Second = 2,
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Kilogram)]
        Kilogram = 3
    }
}
