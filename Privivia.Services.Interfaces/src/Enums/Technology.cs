/*
 * Measurement technologies with localized display names; members are declared out of numeric
 * order, and 0 and 5 are unused.
 */
using System.ComponentModel.DataAnnotations;
using Privivia.Resources;

namespace Privivia.Services.Interfaces.Enums
{
    public enum Technology
    {
        
        /// <summary>
        /// Every number is set explicitly, so reordering declarations changes no value, but
        /// default(Technology) is 0, which is no named member, and Enum.IsDefined returns false for
        /// it.
        /// </summary>
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Contact)]
        Contact  = 7,
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Plate)]
        Plate = 3,
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Accelerometer)]
        Accelerometer = 4,
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Encoder)]
        Encoder = 1,
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Sensor)]
        Sensor = 2,
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Goniometer)]
        Goniometer = 6
    }
}
