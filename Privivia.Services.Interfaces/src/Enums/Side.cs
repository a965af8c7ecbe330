/*
 * Side choice with Both as 0, the default; because ResourceType is set, each literal Name is used
 * as a resource key on PriviviaSharedResource.
 */
using System.ComponentModel.DataAnnotations;
using Privivia.Resources;

namespace Privivia.Services.Interfaces.Enums
{
    public enum Side
    {
        [Display(ResourceType = typeof(PriviviaSharedResource), Name="Both")]
        Both = 0,
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = "Left")]
        Left = 1,
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = "Right")]
        Right = 2
    }
}
