/*
 * ILicenseChecker over the ArmDot.Client licence library: each check passes the library's int
 * status code through. Without rights the program runs as the Demo edition with the Demo feature
 * only; the company name is registered in info slot 3, the one the reports read back.
 */
using System;
using ArmDot.Client;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
using Privivia.ObdeRex.Domain.Services.Tools;

namespace Privivia.ObdeRex.Domain.Entities.LicenseManager
{
    public class LicenseChecker : ILicenseChecker
    {
        private const int CompanyInfo = 3;

        private readonly AppFeatures _features = new AppFeatures();

        public SoftwareEditions Edition
        {
            get { return HaveRights() ? SoftwareEditions.Standard : SoftwareEditions.Demo; }
        }

        public AppFeatures Features
        {
            get { return _features; }
        }

        public string Company
        {
            set { Api.RegisterInfo(CompanyInfo, value); }
        }

        public DateTime Expiry
        {
            get { return Api.Expiry; }
        }

        public int Initialize()
        {
            return Checked(Api.Initialize());
        }

        public int CheckFile(int selection)
        {
            return Checked(Api.CheckFile(selection));
        }

        public bool HaveRights()
        {
            return Api.HaveRights();
        }

        public int Validate(string code)
        {
            return Checked(Api.Validate(code));
        }

        public string GetInfo(int i)
        {
            return Api.GetInfo(i);
        }

        public int RegisterInfo(int i, string info)
        {
            return Api.RegisterInfo(i, info);
        }

        public int DaysLeft()
        {
            return Math.Max(0, (Expiry - DateTime.Today).Days);
        }

        public void CloseLibrary()
        {
            Api.Close();
        }

        /// <summary>
        /// Sets the features to what the library's answer grants: Demo unless there are rights.
        /// </summary>
        private int Checked(int status)
        {
            if (HaveRights())
            {
                _features.ClearFlag(AppFeatures.Demo);
            }
            else
            {
                _features.SetFlag(AppFeatures.Demo);
            }
            return status;
        }
    }
}
