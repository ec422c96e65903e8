/*
 * The rewards contract: check rewards against a ride count, list rewards by category and refresh
 * the unlocked ones.
 */
using Zalraria.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalraria.Services {
    public interface IRewardsService {
        void VerifyRewards(string updateRewards, int rideCount);
        List<Reward> GetRewardsByCategory(string category);
        Task UpdateUnlockedRewards();
    }
}
