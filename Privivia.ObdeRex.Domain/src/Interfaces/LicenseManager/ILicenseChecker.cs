/*
 * Contract for reading and checking a license: edition, feature set, expiry and remaining days,
 * plus file checks, code validation and info slots read and written by integer index. The order is
 * Initialize first, then the checks, and CloseLibrary last to release the library. Most operations
 * return int status codes, which callers compare against the library's codes. Company is
 * write-only, so the customer name can be given but not read back through this interface.
 */
using System;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Services.Tools;

namespace Privivia.ObdeRex.Domain.Interfaces.LicenseManager
{
    /// <summary>
    /// Provides access to methods used to evaluate and validate license file
    /// </summary>
    public interface ILicenseChecker
    {
        /// <summary>
        /// represents enum that describes software edition for example
        /// basic advanced professional lite etc.
        /// </summary>
        SoftwareEditions Edition { get; }
        /// <summary>
        /// Features has only a getter, so only the implementation fills it.
        /// </summary>
        AppFeatures Features { get; }
        /// <summary>
        /// represents client/customer name
        /// </summary>
        string Company { set; }
        /// <summary>
        /// License expiring date, if expired silently shutdown all test data recordings etc.
        /// </summary>
        DateTime Expiry { get; }
        /// <summary>
        /// this method must be invoked before other methods as some values
        /// will not be initialized container will not be initialized!!!
        /// this method invokes underlying library method which returns int value that will be used to check 
        /// result of the operation.
        /// </summary>
        /// <returns>int</returns>
        int Initialize();
        /// <summary>
        /// Checks license file
        /// </summary>
        int CheckFile(int selection);

        /// <summary>
        /// HaveRights returns a plain bool, unlike the int status codes of the checking methods
        /// around it.
        /// </summary>
        bool HaveRights();
        /// <summary>
        /// will be used to validate license file
        /// </summary>
        int Validate(string code);
        /// <summary>
        /// Gets information from container
        /// </summary>
        string GetInfo(int i);
        /// <summary>
        /// Registers information to container
        /// </summary>
        int RegisterInfo(int i, string info);
        /// <summary>
        /// Displays how many days the license is valid
        /// </summary>
        int DaysLeft();
        /// <summary>
        /// just provides access to underlying method that closes the library thus releasing all
        /// handles etc.
        /// </summary>
        void CloseLibrary();
    }
}
