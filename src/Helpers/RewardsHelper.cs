/*
 * Keeps a static cache of rewards loaded from an embedded JSON resource and serves it filtered by
 * category. GetRewardsByCategory fills the cache on first use and again whenever the cache is
 * empty. Both update methods call it first so the cache is loaded. They then merge texts or
 * unlocked flags from other embedded JSON resources into the cached Reward objects, matching by
 * Name. The changes live only in the static list, so later category queries see them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using Zalraria.Models;
using Zalraria.ViewModels;
using Zalraria.ViewModels.Base;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Zalraria.Helpers
{
    public static class RewardsHelper
    {
        /* Attributes
        ____________________________________________ */

        static List<Reward> rewards;

        /* Private methods
        ____________________________________________ */

        static string GetJsonLocalFromAssets(string Type)
        {
            // Resources are looked up in the assembly that defines RewardsViewModel.
            var assembly = typeof(RewardsViewModel).GetTypeInfo().Assembly;
            var platform = "Droid";
            // The resource name is built from the type name. For example, "Rewards" gives
            // Zalraria.Droid.Assets.Rewards.json. A missing resource gives a null stream and
            // StreamReader throws.
            var path = $"Zalraria.{platform}.Assets.{Type}.json";

            Stream stream = assembly.GetManifestResourceStream(path);

            using (StreamReader reader = new StreamReader(stream))
            {
                var json = reader.ReadToEnd();
                return json;
            }
        }

        /* Public methods
        ____________________________________________ */

        public static ObservableCollection<Reward> GetRewardsByCategory(string category)
        {
            // An empty list counts as not loaded, so the resource is read again.
            if (rewards == null || rewards.Count == 0)
            {
                string rewardsJsonString = GetJsonLocalFromAssets("Rewards");
                // DefaultValueHandling.Ignore leaves a property untouched when its JSON value
                // equals the default for its type.
                rewards = JsonConvert.DeserializeObject<List<Reward>>(rewardsJsonString, new JsonSerializerSettings
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore
                });
            }
            // The category must match exactly. Each call returns a new collection, so adding to it
            // or removing from it leaves the cache unchanged.
            var rewardsFiltered = rewards.FindAll((reward) =>
            {
                return reward.Category == category;
            });

            return new ObservableCollection<Reward>(rewardsFiltered);
        }

        public static void UpateRewardTexts()
        {
            // Called only to make sure the cache is loaded; the filtered result is discarded.
            GetRewardsByCategory("All");
            var rewardsJsonString = GetJsonLocalFromAssets("RewardTexts");
            var rewardTexts = JsonConvert.DeserializeObject<List<Reward>>(rewardsJsonString, new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore
            });

            foreach (var rewardText in rewardTexts)
            {
                // Matching uses the exact Name, and only the first reward with that name is
                // updated. Texts with no matching reward are skipped.
                var foundReward = rewards.Find((item) => { return item.Name.Equals(rewardText.Name); });
                if (foundReward != null)
                {
                    foundReward.TextLocked = rewardText.TextLocked;
                    foundReward.TextUnlocked = rewardText.TextUnlocked;
                }
            }
            rewardsJsonString = JsonConvert.SerializeObject(rewards);
        }

        public static void UpdateUnlockedRewards()
        {
            GetRewardsByCategory("All");
            // This resource holds a plain list of reward names.
            var rewardsJsonString = GetJsonLocalFromAssets("UnlockedRewards3");
            var unlockedRewards = JsonConvert.DeserializeObject<List<string>>(rewardsJsonString, new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore
            });

            foreach (var unlockedReward in unlockedRewards)
            {
                var foundReward = rewards.Find((item) => { return item.Name.Equals(unlockedReward); });
                if (foundReward != null)
                {
                    // This only ever sets the flag to true; no name in the file locks a reward.
                    foundReward.IsUnlocked = true;
                }
            }
            rewardsJsonString = JsonConvert.SerializeObject(rewards);
        }
    }
}
