/*
 * Two methods whose display names are literal text, not resource keys.
 */
using System.ComponentModel.DataAnnotations;

namespace Privivia.Services.Interfaces.Enums
{
    public enum RfdMethod
    {
        [Display(Name="F100ms,F150ms")]
        Fixed = 1,
        [Display(Name = "80%, 90%")]
        Window = 2
    }
}
