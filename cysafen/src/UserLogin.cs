/*
 * Holds a signed-in user's identity, locale and permission flags, and checks or changes rights by
 * loading the user's UserSet through a BaseDataSet built from the shared GlobalVars. A superuser
 * passes every right except a PMO-restricted one when the global user set reports the PMO feature;
 * other users defer to their own UserSet. Applying a locale sets the thread's cultures and takes
 * the currency code from the matching region.
 */
namespace cysafen
{
    using System;
    using System.Globalization;
    using System.Runtime.Serialization;
    using System.Threading;

    public class UserLogin
    {
        /// <summary>
        /// IgnoreDataMember leaves GlobalVars out of data-contract serialization, so a deserialized
        /// instance has it null until assigned.
        /// </summary>
        [IgnoreDataMember]
        public GlobalVars GlobalVars;
        public TimeZoneInfo TimeZoneInfo;

        public string sUsername = "";
        public string sPassword = "";
        public string sUserId = "";
        public string sEmail = "";
        public DayOfWeek WeekStart = DayOfWeek.Monday;
        public string sLocale = "";
        public string sISO4217CurrencyCode = "";
        public string sCurrencySym = "";
        public bool bAdmin = false;
        public bool bSuperuser = false; // User can - login to view other users and certain Admin tasks

        // constructor - let caller loook up user
        public UserLogin(GlobalVars gv)
        {
            GlobalVars = gv;
        }

        public bool HasRight(int iRight)
        {
            if (bSuperuser == true)
            {
                // Superusers don't have access to features/rights that are restricted to PMO only users
                if (UserSet.IsRightRestrictedByProjectManagementOnly(iRight) == true)
                {
                    BaseDataSet bds = new BaseDataSet(this.GlobalVars);
                    UserSet us = bds.GetGlobalUserSet(false);
                    if (us != null)
                    {
                        // Refusal needs both a PMO-restricted right and a found global set
                        // reporting UF_PMO; if that set is null, the superuser is granted the
                        // right.
                        if (us.LoggedInUserHasFeature(Globals.UF_PMO) == true)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            else
            {
                BaseDataSet bds = new BaseDataSet(this.GlobalVars);
                // Non-superusers are looked up by sUserId, and a missing set ends at the false
                // below.
                var userset = bds.GetUserSet(this.sUserId, false);
                if (userset != null)
                {
                    return userset.HasRight(iRight);
                }
            }
            return false;
        }


        public void SetRight(int iRight, bool bHasRight)
        {
            BaseDataSet bds = new BaseDataSet(this.GlobalVars);
            var userset = bds.GetUserSet(this.sUserId, false);
            if (userset != null)
            {
                userset.SetRight(iRight, bHasRight);
                // Update writes the changed right back; if no set exists for sUserId, nothing
                // changes.
                userset.Update();
                UserSet us = bds.GetGlobalUserSet(true);
            }
        }

        public void CheckSetCurrentThreadLocale()
        {
            // Picks up culture and currency

            if (string.IsNullOrEmpty(this.sLocale) == false)
            {
                // If RegionInfo throws after the cultures are set, the thread keeps the new
                // culture while sISO4217CurrencyCode stays unchanged.
                try
                {
                    // A neutral name such as "fr" yields a specific culture such as fr-FR, and an
                    // unknown name throws into the catch below.
                    var culture = CultureInfo.CreateSpecificCulture(this.sLocale);
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = culture;

                    // if locale set then currency should be auto found
                    RegionInfo ri = new RegionInfo(Thread.CurrentThread.CurrentUICulture.LCID);
                    if (ri != null)
                    {
                        // For example, locale "en-GB" gives currency code "GBP"; sCurrencySym is
                        // not touched here.
                        this.sISO4217CurrencyCode = ri.ISOCurrencySymbol;
                    }
                }
                catch (Exception ex)
                {
                    string sErr = ex.Message;
                }
            }
        }
    }
}
