/*
 * Shared or local questionnaire visibility with localized display names; numbering starts at 1, so
 * 0 is neither.
 */
using System.ComponentModel.DataAnnotations;
using Privivia.Resources;

namespace Privivia.Services.Interfaces.Enums
{
    public enum QuestionnaireVisibility
    {
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Shared)]
        Shared = 1,
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Local)]
        Local = 2

    }
}
