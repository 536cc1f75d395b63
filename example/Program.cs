/*
 * Runs a first start of the client on a new temporary data folder. It stores and checks a local
 * account, then fills one screen's prizes, participants and a winner, and prints them back.
 * DataPath is set before any service is created, so everything this run writes lands in that
 * folder.
 */
using System;
using System.IO;
using WeiXinScreen;
using WeiXinScreen.Models;
using WeiXinScreen.Models.CheckInHelperModels;

namespace Example
{
    /// <summary>
    /// What the client does on a first start, on a new data folder.
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            // The trailing backslash is needed because paths such as ConfigPath are built by plain
            // concatenation. The "N" format gives 32 hex digits without hyphens, so each run gets
            // its own folder.
            SQLiteDBHelper.DataPath = Path.Combine(Path.GetTempPath(), "WeiXinScreen-" + Guid.NewGuid().ToString("N")) + "\\";

            SQliteGlobalService global = new SQliteGlobalService();
            global.InsertUser(new UserDefine { Id = "u1", NickName = "Host", Phone = "13800000000", Pwd = "secret" });
            Console.WriteLine("Password accepted: " + global.CheckUser("u1", "secret"));

            SQliteTaskService screen = new SQliteTaskService("13800000000", "42");
            screen.InsertPrizes(new[]
            {
                new TaskReward { Id = 1, Title = "First prize", Total = 1, PerDrawCount = 1 },
                new TaskReward { Id = 2, Title = "Second prize", Total = 3, PerDrawCount = 1 }
            });
            screen.InsertUsers(new[]
            {
                new LocalScreenUser { UserId = "p1", UserRealName = "Zhang San", ShowName = "Zhang San" },
                new LocalScreenUser { UserId = "p2", UserRealName = "Li Si", ShowName = "Li Si" }
            });
            screen.InsertPrizeUsers(new[]
            {
                new RewardInfo { RewardGuid = Guid.NewGuid().ToString(), GoodsId = "1", GoodsTitle = "First prize", UserId = "p2", UserRealName = "Li Si" }
            });
            // Sets prize 1's won count to 1 to match the single winner above, so the first prize
            // line prints 1/1.
            screen.UpdatePrizeBeRewardCount(1, 1);

            foreach (TaskReward prize in screen.QueryPrizes())
            {
                Console.WriteLine("Prize " + prize.Id + " " + prize.Title + ": " + prize.BeRewardCount + "/" + prize.Total + " won");
            }

            foreach (RewardInfo winner in screen.QueryPrizeUsers())
            {
                // RewardTime was left unset on the winner, so this prints the time filled in when
                // it was inserted.
                Console.WriteLine("Winner " + winner.UserRealName + " (" + winner.UserId + ") got " + winner.GoodsTitle + " at " + winner.RewardTime);
            }
        }
    }
}
