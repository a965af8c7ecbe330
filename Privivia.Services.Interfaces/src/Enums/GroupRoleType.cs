/*
 * Group membership roles and the join-request and invitation states, each with a localized display
 * name, numbered 1 to 5 with no 0 member.
 */
using System.ComponentModel.DataAnnotations;
using Privivia.Resources;

namespace Privivia.Services.Interfaces.Enums
{
    // ReSharper disable once CheckNamespace
    public enum  GroupRoleType
    {
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Member)]
        Member = 1,

        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Admin)]
        Admin = 2,

        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.CoAdmin)]
        CoAdmin = 3,

        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.JoinRequest)]
        JoinRequest = 4,

        /// <summary>
        /// The enum has no [Flags], so values must not be OR-ed together: Member | Admin gives 3,
        /// which reads as CoAdmin.
        /// </summary>
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Invitation)]
        Invitation = 5
       
    }
}
