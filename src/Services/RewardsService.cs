/*
 * Keeps the reward catalogue in memory in _rewards and stores it as JSON in
 * AppSettings.LocalRewards. VerifyRewards starts a background UpdateRewards when the local copy is
 * missing or its stored update marker differs. UpdateRewards merges a remote JSON list into the
 * catalogue. GetRewardsByCategory attaches icons read from an embedded resource file, and
 * UpdateUnlockedRewards marks rewards unlocked from ids returned by the server. Each public method
 * calls GetRewards first, so the list is loaded from settings, or created empty, before it is
 * read.
 */
using Zalraria.Models;
using Zalraria.Services.Logger;
using Zalraria.Services.Request;
using Zalraria.ViewModels;
using Zalraria.ViewModels.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Zalraria.Services
{
    /// <summary>
    /// Carries a short code-like message such as GET_REWARDS_UNLOCKED_ERROR together with the
    /// underlying exception.
    /// </summary>
    public class RewardException : Exception
    {
        public RewardException(string message) : base(message)
        {
        }
        public RewardException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class RewardsService : IRewardsService
    {
        IRequestService _requestService;
        string _urlJsonRewards = "https://storage.googleapis.com/biblioteca-multimedia/rewards/rewards.json";
        List<Reward> _rewards;
        List<Reward> _iconRewards;
        /// <summary>
        /// Set by VerifyRewards and read by GetUnlockedRewards to decide whether to request every
        /// unlocked id.
        /// </summary>
        int _rideCount;
        /// <summary>
        /// Monitor locks are reentrant, so SaveRewards and GetRewards can take this lock again
        /// while UpdateRewards already holds it.
        /// </summary>
        readonly object _rewardsLock = new object();
        public RewardsService(IRequestService requestService)
        {
            _requestService = requestService;
        }
        /// <summary>
        /// Returns at once. The download runs on a thread-pool task, and its result is not awaited
        /// here.
        /// </summary>
        public void VerifyRewards(string updateRewards, int rideCount)
        {
            _rideCount = rideCount;
            if (String.IsNullOrWhiteSpace(AppSettings.LocalRewards) || !AppSettings.LastRewardsUpdate.Equals(updateRewards))
            {
                _ = Task.Run(async () =>
                {
                    //Si la actulización es exitosa, tomamos en cuenta se actualizó el local rewards.
                    bool result = await UpdateRewards();
                    // The marker is stored only on success, so a failed download is tried again on
                    // the next call that passes the same marker.
                    if (result)
                        AppSettings.LastRewardsUpdate = updateRewards;

                });
            }
        }
        /// <summary>
        /// Returns false when the download or parse throws, or when the JSON deserializes to null.
        /// Otherwise it merges the list, saves it and returns true.
        /// </summary>
        public async Task<bool> UpdateRewards()
        {
            // Loads any stored catalogue first, so rewards that already exist keep their unlocked
            // state through the merge.
            GetRewards();
            List<Reward> rewardTexts = null;
            string json = null;
            try
            {
                Console.WriteLine("Obteniendo json Rewards");
                json = await _requestService.GetJsonDataFromStream(_urlJsonRewards,false).ConfigureAwait(false);
                Console.WriteLine($"Respuesta: {json}");
                rewardTexts = JsonConvert.DeserializeObject<List<Reward>>(json, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore });
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                // The report is sent in the background and the exception is not rethrown, so the
                // method goes on with rewardTexts still null and returns false.
                _ = Task.Run(async () =>
                {
                    await Locator.Instance.Resolve<ILoggerService>().SendReport(exception, new string[] { "jsonRewards error al obtenerlo", $"url:{_urlJsonRewards}", $"respuesta:{((json != null) ? json : "respuesta es null")}" }).ConfigureAwait(false);
                });
            }

            if (rewardTexts == null)
                return false;


            lock (_rewardsLock)
            {
                // This is a mark-and-sweep merge. With local ids 1, 2 and 3 and remote ids 2 and
                // 4, reward 2 is refreshed, 4 is added, and 1 and 3 stay flagged and are removed
                // below.
                _rewards.ForEach(reward =>
                {
                    reward.IsDeleted = true;
                });
                foreach (Reward rewardText in rewardTexts)
                {
                    Reward reward = _rewards.Find(item => item.Id.Equals(rewardText.Id));
                    // An existing reward keeps its Category, Name, Icon and IsUnlocked values.
                    // Only the two texts and IconOriginal come from the remote copy.
                    if (reward != null)
                    {
                        reward.TextLocked = rewardText.TextLocked;
                        reward.TextUnlocked = rewardText.TextUnlocked;
                        reward.IconOriginal = rewardText.Icon;
                        reward.IsDeleted = false;
                    }
                    else
                    {
                        reward = new Reward
                        {
                            Id = rewardText.Id,
                            Category = rewardText.Category,
                            Name = rewardText.Name,
                            Icon = rewardText.Icon,
                            TextLocked = rewardText.TextLocked,
                            TextUnlocked = rewardText.TextUnlocked,
                            IconOriginal = rewardText.Icon,
                            IsDeleted = false
                        };
                        _rewards.Add(reward);
                    }
                }

                _rewards.RemoveAll(reward => reward.IsDeleted);
                SaveRewards();
            }
            return true;
        }

        /// <summary>
        /// A missing resource gives a null stream, which makes StreamReader throw. That failure,
        /// like any parse error, is wrapped in a RewardException.
        /// </summary>
        void GetIconRewards()
        {
            try
            {
                var assembly = typeof(RewardsViewModel).GetTypeInfo().Assembly;
                Stream stream = assembly.GetManifestResourceStream("Zalraria.Droid.Assets.rewardsicons.json");
                using (var reader = new StreamReader(stream))
                {
                    var text = reader.ReadToEnd();
                    _iconRewards = JsonConvert.DeserializeObject<List<Reward>>(text, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore });
                }
            }
            catch (Exception exception)
            {

                throw new RewardException("GET_REWARDS_ICONS_LOCAL_ERROR", exception);
            }


        }
        /// <summary>
        /// The stored JSON is read only while the in-memory list is null or empty, so changes in
        /// memory take priority. The method never returns null.
        /// </summary>
        List<Reward> GetRewards()
        {
            lock (_rewardsLock)
            {
                if (!String.IsNullOrWhiteSpace(AppSettings.LocalRewards))
                    if (_rewards == null || _rewards.Count == 0)
                        _rewards = JsonConvert.DeserializeObject<List<Reward>>(AppSettings.LocalRewards, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore });
                if (_rewards == null)
                    _rewards = new List<Reward>();
                return _rewards;
            }
        }

        void SaveRewards()
        {
            lock (_rewardsLock)
            {
                // An empty list is never written. If the catalogue empties, the old JSON stays
                // stored and GetRewards reloads it once the in-memory list is empty.
                if (_rewards != null && _rewards.Count > 0)
                {
                    AppSettings.LocalRewards = JsonConvert.SerializeObject(_rewards);
                }
            }
        }

        public List<Reward> GetRewardsByCategory(string category)
        {
            GetRewards();
            // The icon file is read again only while _iconRewards is still null, so a failed read
            // is retried on the next call.
            if (_iconRewards == null)
            {
                try
                {
                    GetIconRewards();
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception);
                    _ = Task.Run(async () =>
                    {
                        await Locator.Instance.Resolve<ILoggerService>().SendReport(exception, new string[] { "RewardsService->GetRewardsByCategory", "Iconos Locales no se pudieron obtener" }).ConfigureAwait(false);
                    });
                }

            }
            lock (_rewardsLock)
            {
                _rewards.ForEach(reward =>
                {
                    // The icon of every reward is overwritten from the icon file. A reward with no
                    // matching id, or any reward when the file could not be read, gets a null
                    // Icon.
                    reward.Icon = this._iconRewards?.Find(item => item.Id.Equals(reward.Id))?.Icon;
                });

                // The match is exact against the lowercased argument, so only lowercase stored
                // categories can match, and a null argument throws here.
                category = category.ToLower();
                var rewards = _rewards.FindAll(reward => reward.Category.Equals(category));
                // A new list is returned, but it holds the same Reward objects as the cache.
                return new List<Reward>(rewards);
            }
        }

        async Task<List<int>> GetUnlockedRewards()
        {
            string endpoint = "clientes/get_unlocked_rewards.json";
            string queryString = null;

            // For example, with 5 rides and no unlocked reward the request adds forceToGetAll=1.
            // With 2 rides, or with any reward already unlocked, the query string stays null.
            bool forceGetRewards = _rewards.FindAll(reward => reward.IsUnlocked).Count == 0 && _rideCount >= 3;
            if (forceGetRewards)
                queryString = "forceToGetAll=1";

            List<int> response = null;
            try
            {
                response = await _requestService.GetAsync<List<int>>(endpoint, queryString, AuthMethodType.Token).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                throw new RewardException("GET_REWARDS_UNLOCKED_ERROR", exception);
            }
            return response;
        }
        /// <summary>
        /// Sets flags only to true and never clears them, and ids that are not in the catalogue are
        /// ignored. A RewardException from the request propagates and skips the save.
        /// </summary>
        public async Task UpdateUnlockedRewards()
        {
            GetRewards();
            var datalist = await GetUnlockedRewards();
            if (datalist != null)
            {
                foreach (int unlockedReward in datalist)
                {
                    Reward reward = _rewards.Find(item => item.Id.Equals(unlockedReward));
                    if (reward != null)
                        reward.IsUnlocked = true;
                }
            }
            // Runs even when the server returned null, so the current catalogue is written back
            // anyway.
            SaveRewards();
        }
    }
}
