/*
 * Supplies game settings, most of them read from the remote config through
 * PlaygroundSDK.GetConfigVariable on every access, with a built-in default when the variable is
 * null or empty. Nothing is cached, so a config change shows up on the next read. Values are
 * parsed directly, so a value that is present but malformed throws instead of falling back to the
 * default.
 */
using System;
using UnityEngine;

public class DtDConfig
{
    /// <summary>
    /// A mutable switch that changes the defaults of CollectEmails and PremiumPrice.
    /// </summary>
    public static bool IS_WEB_BUILD = false;

	public static bool AlwaysAllowDailyChallenge
	{
		get
		{
            return false;
		}
	}

    public static string NEW_DC_MESSAGE
    {
        get
        {
            string message = PlaygroundSDK.GetConfigVariable("daily_challenge_message");
            if (string.IsNullOrEmpty(message) == false)
            {
                // Each "%L" in the config text becomes "Level " plus the sequence of tomorrow's
                // daily challenge; for example, "Beat %L!" with sequence 12 gives "Beat Level
                // 12!".
                return message.Replace("%L", "Level " + LevelChallengeModel.GetTomorrowsDailyChallenge().Level.sequence);
            }

            return "Have you played today's daily challenge?";
        }
    }

    public static int NEW_DC_OFFSET
    {
        get
        {
            string offset = PlaygroundSDK.GetConfigVariable("daily_challenge_hours");
            if (string.IsNullOrEmpty(offset) == false)
            {
                return int.Parse(offset);
            }

            return 24;
        }
    }

    public static bool ShowChartboostAds
    {
        get
        {
            // Owning the premium pack or the other ad-hiding flag turns ads off before the config
            // is checked; after that, only the exact string "false" disables ads, while "False" or
            // a missing value leaves them on.
            if (Player.HasPremiumPack || Player.HasAdsHiddenByUncleQuavivo)
            {
                return false;
            }

            string show_chartboost_ads = PlaygroundSDK.GetConfigVariable("show_chartboost_ads");
            if (show_chartboost_ads == "false")
            {
                return false;
            }
            return true;
        }
    }
    
    public static int AdCooldownSeconds
    {
        get
        {
            string ad_time = PlaygroundSDK.GetConfigVariable("ad_cooldown_seconds");
            if (ad_time == null || ad_time == string.Empty)
            {
                return 120;
            }
            return int.Parse(ad_time);
        }
    }

    public static float AdUpsellProbability
    {
        get
        {
            string probability = PlaygroundSDK.GetConfigVariable("ad_upsell_probability");
            if (probability == null || probability == string.Empty)
            {
                return .125f;
            }
            // Float settings parse with the invariant culture, so "0.5" reads the same under any
            // device locale; int settings use the current culture.
            return float.Parse(probability, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public static int SecondsPerHeart
    {
        get
        {
            string seconds = PlaygroundSDK.GetConfigVariable("seconds_per_heart");
            if (seconds == null || seconds == string.Empty)
            {
                return 1200;
            }
            return int.Parse(seconds);
        }
    }

    public static string HeartsFullTitle
    {
        get
        {
            string text = PlaygroundSDK.GetConfigVariable("hearts_full_title");
            if (text == null || text == string.Empty)
            {
                return "Defend the Dam";
            }

            return text;
        }
    }

    public static string HeartsFullBody
    {
        get
        {
            string text = PlaygroundSDK.GetConfigVariable("hearts_full_body");
            if (text == null || text == string.Empty)
            {
                return "Your hearts are full! Time to defend the dam!";
            }

            return text;
        }
    }

    public static float BadgerStunTime
    {
        get
        {
            string stun = PlaygroundSDK.GetConfigVariable("badger_stun_time");
            if (stun == null || stun == string.Empty)
            {
                return 0.5f;
            }

            return float.Parse(stun, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public static float BisonStunTime
    {
        get
        {
            string stun = PlaygroundSDK.GetConfigVariable("bison_stun_time");
            if (stun == null || stun == string.Empty)
            {
                return 4f;
            }

            return float.Parse(stun, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public static bool ShowComingSoonBanner
    {
        get
        {
            string banner = PlaygroundSDK.GetConfigVariable("show_coming_soon_banner");
            if (banner == null || banner == string.Empty)
            {
                return true;
            }

            // bool.Parse accepts "true" or "false" in any letter case and throws on anything else.
            return bool.Parse(banner);
        }
    }

    /// <summary>
    /// Estimated server time in Unix seconds: local UTC Unix seconds plus an offset read from
    /// PlayerPrefs key "utc_server_offset", with a default when the key is absent.
    /// </summary>
    public static double SecondsSinceServerEpoch
    {
        get
        {
            return DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds + double.Parse(PlayerPrefs.GetString("utc_server_offset", "-18000"));
        }
        set
        {
            // Stores the gap between the given server time and local time. For example, server
            // 1000 while local is 900 stores 100, so a read when local is 950 returns 1050. The
            // write goes through DataManager under the same key the getter reads from PlayerPrefs.
            double diff = value - DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            DataManager.SetString("utc_server_offset", diff.ToString());
        }
    }

    public static bool CollectEmails
    {
        get
        {
            string collect_emails = PlaygroundSDK.GetConfigVariable("collect_emails");
            if (collect_emails == null || collect_emails == string.Empty)
            {
                // With no config value, web builds default to not collecting emails and other
                // builds default to collecting them.
                if (IS_WEB_BUILD)
                {
                    return false;
                }
                return true;
            }

            return bool.Parse(collect_emails);
        }
    }

    public static int FreeGemsFromEmail
    {
        get
        {
            string reward = PlaygroundSDK.GetConfigVariable("email_reward");
            if (reward == null || reward == string.Empty)
            {
                return 50;
            }

            return int.Parse(reward);
        }
    }

    public static int PremiumPrice
    {
        get
        {
            string price = PlaygroundSDK.GetConfigVariable("premium_price");
            if (price == null || price == string.Empty)
            {
                // With no config value, the price defaults to 3 on web builds and 5 on other
                // builds.
                if (IS_WEB_BUILD)
                {
                    return 3;
                }
                return 5;
            }

            return int.Parse(price);
        }
    }
}
