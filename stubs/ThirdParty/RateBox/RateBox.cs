// Stand-in for Paper Plane Tools' RateBox (not here): rate-prompt statistics kept in PlayerPrefs and checked against RateBoxConditions; the store page opens through Application.OpenURL.
using System;
using UnityEngine;

namespace PaperPlaneTools
{
    /// <summary>
    /// Init takes the text settings argument but never uses it, while the real RateBox uses its
    /// text settings for the wording of the rating dialog.
    /// </summary>
    public class RateBoxConditions
    {
        public int MinSessionCount;
        public int MinCustomEventsCount;
        public int DelayAfterInstallInSeconds;
        public int DelayAfterLaunchInSeconds;
        public int PostponeCooldownInSeconds;
        public bool RequireInternetConnection;
    }

    public class RateBoxStatistics
    {
        public int SessionsCount;
        public int CustomEventsCount;
        public int AppInstallAt;
        public int AppLaunchAt;
        public int DialogShownAt;
        public bool DialogIsRated;
    }

    public class RateBox
    {
        private const string PrefsPrefix = "PaperPlaneTools.RateBox.";

        private static RateBox s_Instance;

        public static RateBox Instance
        {
            get
            {
                if (s_Instance == null)
                    s_Instance = new RateBox();
                return s_Instance;
            }
        }

        public bool DebugMode;
        public RateBoxStatistics Statistics = new RateBoxStatistics();
        public RateBoxConditions Conditions = new RateBoxConditions();
        public string RateUrl = string.Empty;

        public static string GetStoreUrl(string appStoreAppId, string playMarketBundleId)
        {
            if (!string.IsNullOrEmpty(playMarketBundleId))
                return "https://play.google.com/store/apps/details?id=" + playMarketBundleId;
            if (!string.IsNullOrEmpty(appStoreAppId))
                return "https://apps.apple.com/app/id" + appStoreAppId;
            return string.Empty;
        }

        // One call a launch: loads the statistics, counts the session, stamps install and launch times.
        public void Init(string rateUrl, RateBoxConditions conditions, object textSettings)
        {
            RateUrl = rateUrl ?? string.Empty;
            Conditions = conditions ?? new RateBoxConditions();
            LoadStatistics();
            int now = Time();
            if (Statistics.AppInstallAt == 0)
                Statistics.AppInstallAt = now;
            Statistics.AppLaunchAt = now;
            Statistics.SessionsCount++;
            SaveStatistics();
        }

        public bool CheckConditionsAreMet()
        {
            if (DebugMode)
                return true;
            if (Statistics.DialogIsRated)
                return false;
            if (Statistics.SessionsCount < Conditions.MinSessionCount)
                return false;
            if (Statistics.CustomEventsCount < Conditions.MinCustomEventsCount)
                return false;
            int now = Time();
            if (now < Statistics.AppInstallAt + Conditions.DelayAfterInstallInSeconds)
                return false;
            if (now < Statistics.AppLaunchAt + Conditions.DelayAfterLaunchInSeconds)
                return false;
            if (Statistics.DialogShownAt != 0 && now < Statistics.DialogShownAt + Conditions.PostponeCooldownInSeconds)
                return false;
            return true;
        }

        public void GoToRateUrl()
        {
            Statistics.DialogIsRated = true;
            SaveStatistics();
            Application.OpenURL(RateUrl);
        }

        public void SaveStatistics()
        {
            PlayerPrefs.SetInt(PrefsPrefix + "SessionsCount", Statistics.SessionsCount);
            PlayerPrefs.SetInt(PrefsPrefix + "CustomEventsCount", Statistics.CustomEventsCount);
            PlayerPrefs.SetInt(PrefsPrefix + "AppInstallAt", Statistics.AppInstallAt);
            PlayerPrefs.SetInt(PrefsPrefix + "AppLaunchAt", Statistics.AppLaunchAt);
            PlayerPrefs.SetInt(PrefsPrefix + "DialogShownAt", Statistics.DialogShownAt);
            PlayerPrefs.SetInt(PrefsPrefix + "DialogIsRated", Statistics.DialogIsRated ? 1 : 0);
            PlayerPrefs.Save();
        }

        // Unix time in seconds.
        public int Time()
        {
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private void LoadStatistics()
        {
            Statistics = new RateBoxStatistics
            {
                SessionsCount = PlayerPrefs.GetInt(PrefsPrefix + "SessionsCount", 0),
                CustomEventsCount = PlayerPrefs.GetInt(PrefsPrefix + "CustomEventsCount", 0),
                AppInstallAt = PlayerPrefs.GetInt(PrefsPrefix + "AppInstallAt", 0),
                AppLaunchAt = PlayerPrefs.GetInt(PrefsPrefix + "AppLaunchAt", 0),
                DialogShownAt = PlayerPrefs.GetInt(PrefsPrefix + "DialogShownAt", 0),
                DialogIsRated = PlayerPrefs.GetInt(PrefsPrefix + "DialogIsRated", 0) != 0,
            };
        }
    }
}
