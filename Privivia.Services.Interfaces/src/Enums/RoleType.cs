/*
 * Role flags with localized display names; User, Admin and SuperAdmin are separate bits, so they
 * combine, for example User | Admin = 3.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Privivia.Resources;

namespace Privivia.Services.Interfaces.Enums
{
    [Flags]
    // ReSharper disable once CheckNamespace
    public enum RoleType
    {
        /// <summary>
        /// Guest is 0, the empty set, so HasFlag(RoleType.Guest) is true for every value.
        /// </summary>
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Guest)]
        Guest = 0,
        
        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.User)]
        User = 1,

        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.Admin)]
        Admin = 2,

        [Display(ResourceType = typeof(PriviviaSharedResource), Name = Const.SuperAdmin)]
        SuperAdmin = 4
    }
}
