/*
 * Exercises SQliteTaskService on a fresh data folder for each test. It covers prizes,
 * participants, winners, pictures, groups, screens, global tasks and draw lists, and how preset
 * users are filtered against a group's draw lists. Open builds a service for one fixed telephone
 * and a given screen id. The first test shows that every screen id gets its own Prize_, User_,
 * Reward_ and ConspiracyUser_ tables inside one file per telephone. The small builders fix the
 * fields that do not matter, so each assertion varies only what it checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WeiXinScreen;
using WeiXinScreen.Models;
using WeiXinScreen.Models.CheckInHelperModels;
using Xunit;

namespace WeiXinScreen.Tests
{
    public class TaskServiceTests : ServiceTestBase
    {
        private const string Telephone = "13800000000";

        /// <summary>
        /// Each call makes a new service object. Tests reopen screen 42 this way to show that data
        /// persists in the file, not in the object.
        /// </summary>
        private static SQliteTaskService Open(string screenId = "42")
        {
            return new SQliteTaskService(Telephone, screenId);
        }

        /// <summary>
        /// A day as the group window sees it: the clock at UTC+8, moved by the given days.
        /// </summary>
        private static string Day(int days)
        {
            return DateTime.UtcNow.AddHours(8).AddDays(days).ToString("yyyy-MM-dd");
        }

        private static ScreenGroup Group(int id, string begin, string end, params string[] screenIds)
        {
            // RelatedTaskId is always 7, so QueryScreenGroups(7) can find these groups and
            // QueryScreenGroups(8) finds none.
            return new ScreenGroup { Id = id, Title = "Group " + id, RelatedTaskId = 7, RewardRelationTaskIds = screenIds.ToList(), BeginTime = begin, EndTime = end };
        }

        private static TaskReward Prize(int id, string imgUrl)
        {
            // Every prize allows 5 winners and one per draw; only the id and the picture vary.
            return new TaskReward { Id = id, Title = "Prize " + id, ImgUrl = imgUrl, Total = 5, PerDrawCount = 1 };
        }

        private static RewardInfo Winner(string userId, string rewardTime)
        {
            // Every winner points at prize 1. A null rewardTime is passed through so that the
            // insert can fill it.
            return new RewardInfo { RewardGuid = Guid.NewGuid().ToString(), GoodsId = "1", GoodsTitle = "Prize 1", UserId = userId, RewardTime = rewardTime };
        }

        private static List<string> Sorted(List<string> ids)
        {
            // Sorts the given list in place with an ordinal comparison and returns it, so lists
            // whose stored order is not asserted can be compared; {b, a} becomes {a, b}.
            ids.Sort(StringComparer.Ordinal);
            return ids;
        }

        [Fact]
        public void OpeningMakesTheUsersFileAndEachScreenGetsItsOwnTables()
        {
            SQliteTaskService first = Open("42");
            // Rebuilds the expected path: the DataBase folder, then the service address with
            // invalid file-name characters removed, then User_ plus the telephone and .sqlite.
            string dbPath = SQLiteDBHelper.DataPath + "DataBase\\" + SQLiteDBHelper.FilterInvalidFileName(SQLiteDBHelper.GetServiceConfig()) + "User_" + Telephone + ".sqlite";
            Assert.True(System.IO.File.Exists(dbPath));
            first.InsertPrizes(new[] { Prize(1, "") });

            // Opening screen 43 adds its four tables to the same file rather than creating a new
            // file.
            SQliteTaskService second = Open("43");
            SQLiteDBHelper db = new SQLiteDBHelper(dbPath);
            foreach (string table in new[] { "Prize_43", "User_43", "Reward_43", "ConspiracyUser_43" })
            {
                Assert.True(db.IsExistTable(table), table);
            }

            // Screen 43 starts with no prizes, while a fresh service on screen 42 still finds its
            // one prize.
            Assert.Empty(second.QueryPrizes());
            Assert.Single(Open("42").QueryPrizes());
        }

        [Fact]
        public void GlobalTasksAreStoredQueriedAndDeleted()
        {
            SQliteTaskService service = Open();
            EventObj task = new EventObj { Id = 3, Title = "Annual party", BeginTime = "2026-12-01", EndTime = "2026-12-31" };
            Assert.True(service.InsertGlobalTasks(new[] { task }));

            Assert.Equal("Annual party", service.QueryGlobalTasks().Single().Title);
            EventObj byId = service.QueryGlobalTaskByTaskId(3);
            // Comparing object arrays checks all four fields in one assertion.
            Assert.Equal(new object[] { 3, "Annual party", "2026-12-01", "2026-12-31" }, new object[] { byId.Id, byId.Title, byId.BeginTime, byId.EndTime });

            Assert.True(service.DeleteGlobalTasks());
            Assert.Empty(service.QueryGlobalTasks());
        }

        [Fact]
        public void TheTaskListHoldsTheFiveNewestAndDeletingAnEmptyTableIsFalse()
        {
            SQliteTaskService service = Open();
            EventObj[] tasks = Enumerable.Range(1, 6).Select(i => new EventObj { Id = i, Title = "T" + i, BeginTime = "2026-0" + i + "-01", EndTime = "" }).ToArray();
            service.InsertGlobalTasks(tasks);

            // Tasks 1 to 6 have begin months 01 to 06, and the list returns 6 down to 2, so only
            // five come back, latest first.
            Assert.Equal(new[] { 6, 5, 4, 3, 2 }, service.QueryGlobalTasks().Select(t => t.Id));
            Assert.True(service.DeleteGlobalTasks());
            // A second delete finds nothing to remove and reports false.
            Assert.False(service.DeleteGlobalTasks());
            // The delete also cleared task 1, which the list never showed.
            Assert.Null(service.QueryGlobalTaskByTaskId(1));
        }

        [Fact]
        public void ScreenGroupsAreStoredQueriedUpdatedAndDeleted()
        {
            SQliteTaskService service = Open();
            Assert.True(service.InsertScreenGroups(new[] { Group(1, Day(0), Day(0), "42", "43") }));

            ScreenGroup group = service.QueryScreenGroups(7).Single();
            Assert.Equal(new List<string> { "42", "43" }, group.RewardRelationTaskIds);

            // The new ids are passed as one comma-separated string and the group id as text;
            // "42,44" reads back as the list 42, 44.
            Assert.True(service.UpdateGroupScreenTaskIds("42,44", "1"));
            Assert.Equal(new List<string> { "42", "44" }, service.QueryGroupByGroupId(1).RewardRelationTaskIds);

            Assert.True(service.DeleteGroups(7));
            Assert.Null(service.QueryGroupByGroupId(1));
            // Deleting the groups of task 7 a second time finds none and returns false.
            Assert.False(service.DeleteGroups(7));
        }

        [Fact]
        public void OnlyGroupsWhoseDayWindowHoldsNowAreListedButByIdEveryGroupIsFound()
        {
            SQliteTaskService service = Open();
            // Counting today as day 0: group 1 runs from day -5 to day 0, group 2 ended yesterday
            // and group 3 starts tomorrow. Group 4 has no begin and group 5 has no end, so a blank
            // bound also keeps a group out of the list.
            service.InsertScreenGroups(new[]
            {
                Group(1, Day(-5), Day(0), "42"),
                Group(2, Day(-3), Day(-1), "43"),
                Group(3, Day(1), Day(2), "44"),
                Group(4, "", Day(0), "45"),
                Group(5, Day(0), "", "46")
            });

            // Group 1 ends today: the window runs to the end of that day.
            Assert.Equal(new[] { 1 }, service.QueryScreenGroups(7).Select(g => g.Id));
            Assert.Empty(service.QueryScreenGroups(8));
            // Lookup by id ignores the day window and returns blank times as they were stored.
            Assert.Equal("Group 2", service.QueryGroupByGroupId(2).Title);
            Assert.Equal("", service.QueryGroupByGroupId(4).BeginTime);
        }

        [Fact]
        public void ScreensAreFoundAndDeletedByTheirTaskAndByIdShowTheCachedBackground()
        {
            SQliteTaskService service = Open();
            // Caches picture id "bg" so that screen 42's background can be resolved.
            service.InsertPicture("bg", "http://img.example/bg.png");
            Assert.True(service.InsertScreens(new[]
            {
                new ScreenModel { TaskId = 42, Title = "Draw", TaskSubType = 2, BackgroundUrl = "bg", RelatedTask = "7", RelatedGroup = "1" },
                new ScreenModel { TaskId = 43, Title = "Wall", TaskSubType = 1, BackgroundUrl = "none", RelatedTask = "7", RelatedGroup = "1" },
                new ScreenModel { TaskId = 50, Title = "Other", TaskSubType = 1, RelatedTask = "8", RelatedGroup = "2" }
            }));

            // Only screens whose RelatedTask is "7" are listed; screen 50 belongs to task 8. The
            // order is not asserted, hence the sort.
            Assert.Equal(new[] { 42, 43 }, service.QueryScreens(7).Select(s => s.TaskId).OrderBy(i => i));
            // The list keeps the stored background id, while lookup by screen id swaps a cached id
            // for its URL. An uncached id such as "none" stays as it is.
            Assert.Equal("bg", service.QueryScreens(7).First(s => s.TaskId == 42).BackgroundUrl);
            Assert.Equal("http://img.example/bg.png", service.QueryScreenByScreenId("42").BackgroundUrl);
            Assert.Equal("none", service.QueryScreenByScreenId("43").BackgroundUrl);

            // Deleting by task 7 removes screens 42 and 43 and leaves screen 50.
            Assert.True(service.DeleteScreenps(7));
            Assert.Empty(service.QueryScreens(7));
            Assert.Null(service.QueryScreenByScreenId("42"));
            Assert.Equal("Other", service.QueryScreenByScreenId("50").Title);
        }

        [Fact]
        public void PicturesAreCachedAndUpdatedButAnUncachedIdIsNotUpdated()
        {
            SQliteTaskService service = Open();
            // Pictures can be cached in a batch or one at a time.
            Assert.True(service.InsertPicture(new[] { new PictureModel { PictureId = "a", PictureUrl = "http://img.example/a.png" } }));
            Assert.True(service.InsertPicture("b", "http://img.example/b.png"));
            Assert.True(service.UpdatePicture("a", "http://img.example/a2.png"));

            // Updating an id that was never cached reports false and adds no row, as the
            // dictionary below shows.
            Assert.False(service.UpdatePicture("c", "http://img.example/c.png"));
            Assert.Equal(new Dictionary<string, string> { { "a", "http://img.example/a2.png" }, { "b", "http://img.example/b.png" } }, service.QueryPictures());
        }

        [Fact]
        public void DrawListsAreStoredQueriedAndDeleted()
        {
            SQliteTaskService service = Open();
            // The dictionary maps each screen id to its draw-list user ids. The second argument
            // names the screen whose rows count as local, which the refresh test below relies on.
            Assert.True(service.InsertGroupPrize(new Dictionary<string, List<string>> { { "42", new List<string> { "a", "b" } }, { "43", new List<string> { "b", "c" } } }, "42"));
            Assert.True(service.InsertGroupPrizeWithScreenId("44", new List<string> { "d" }));

            Assert.Equal(new List<string> { "a", "b" }, Sorted(service.QueryGroupPrizeUserIds("42")));
            // Querying several screens merges their lists without duplicates: a and b from 42 plus
            // b and c from 43 give a, b, c.
            Assert.Equal(new List<string> { "a", "b", "c" }, Sorted(service.QueryGroupPrizeUserIds(new List<string> { "42", "43" })));

            // Removing a from screen 42 leaves screen 43's rows untouched.
            Assert.True(service.DeleteGroupPrizeByUserId("42", "a"));
            Assert.Equal(new List<string> { "b" }, service.QueryGroupPrizeUserIds("42"));
            Assert.Equal(new List<string> { "b", "c" }, Sorted(service.QueryGroupPrizeUserIds("43")));

            // Deleting by screen id removes the row that InsertGroupPrizeWithScreenId added.
            Assert.True(service.DeleteGroupPrizeByScreenId("44"));
            Assert.Empty(service.QueryGroupPrizeUserIds("44"));
        }

        [Fact]
        public void OnlyRowsUnderTheGivenScreenAreLocalAndSurviveARefresh()
        {
            SQliteTaskService service = Open();
            service.InsertGroupPrize(new Dictionary<string, List<string>> { { "42", new List<string> { "a" } }, { "43", new List<string> { "b" } } }, "42");
            service.InsertGroupPrizeWithScreenId("44", new List<string> { "c" });
            // The same user on the same screen, once imported from the group and once locally.
            service.InsertGroupPrize(new Dictionary<string, List<string>> { { "44", new List<string> { "c" } } }, "42");
            // The two rows for c under screen 44 come back as a single id.
            Assert.Equal(new List<string> { "c" }, service.QueryGroupPrizeUserIds("44"));

            // The refresh delete drops the imported rows, b under 43 and the imported copy of c
            // under 44. It keeps a, under the given screen 42, and the local c.
            Assert.True(service.DeleteGroupPrize());
            // An empty screen list reads the rows of every screen.
            Assert.Equal(new List<string> { "a", "c" }, Sorted(service.QueryGroupPrizeUserIds(new List<string>())));

            // With a screen id, the delete removes that screen's remaining local row, leaving only
            // a.
            Assert.True(service.DeleteGroupPrize("44"));
            Assert.Equal(new List<string> { "a" }, service.QueryGroupPrizeUserIds(new List<string>()));
            // No imported rows remain, so the refresh delete reports false.
            Assert.False(service.DeleteGroupPrize());
        }

        [Fact]
        public void PrizeCountsAreSetLoweredAndReset()
        {
            SQliteTaskService service = Open();
            Assert.True(service.InsertPrizes(new[] { Prize(1, ""), Prize(2, "") }));

            Assert.True(service.UpdatePrizeBeRewardCount(1, 3));
            Assert.True(service.UpdatePrizeBeRewardCount(2, 1));
            // Two arguments set a prize's won count and one argument lowers it by one, so prize 1
            // goes from 3 to 2 and prize 2 stays at 1.
            Assert.True(service.UpdatePrizeBeRewardCount(1));
            Assert.Equal(2, service.QueryPrizeByPrizeId(1).BeRewardCount);
            Assert.Equal(1, service.QueryPrizeByPrizeId(2).BeRewardCount);

            // With no argument, every prize's won count goes back to 0.
            Assert.True(service.UpdatePrizeBeRewardCount());
            Assert.Equal(new[] { 0, 0 }, service.QueryPrizes().Select(p => p.BeRewardCount));

            Assert.True(service.DeletePrizes());
            Assert.Empty(service.QueryPrizes());
            Assert.Null(service.QueryPrizeByPrizeId(1));
        }

        [Fact]
        public void PrizeListsShowTheCachedPictureButAPrizeByIdKeepsItsPictureId()
        {
            SQliteTaskService service = Open();
            service.InsertPicture("p1", "http://img.example/p1.png");
            service.InsertPrizes(new[] { Prize(1, "p1"), Prize(2, "p2") });

            // The list swaps the cached picture id p1 for its URL and leaves the uncached p2 as it
            // is, while lookup by id returns the raw id.
            Assert.Equal(new[] { "http://img.example/p1.png", "p2" }, service.QueryPrizes().Select(p => p.ImgUrl));
            Assert.Equal("p1", service.QueryPrizeByPrizeId(1).ImgUrl);
        }

        [Fact]
        public void ParticipantsAreStoredQueriedAndDeleted()
        {
            SQliteTaskService service = Open();
            Assert.True(service.InsertUsers(new[]
            {
                new LocalScreenUser { UserId = "5", UserRealName = "Zhang San", FullName = "zs", ShowName = "Zhang San", HeadImgUrl = "h5", PhoneNumber = "139" },
                new LocalScreenUser { UserId = "6", UserRealName = "Li Si", ShowName = "Li Si" }
            }));

            // QueyUsers returns user ids as strings, while QueryUserByUserId takes the id as an
            // int.
            Assert.Equal(new[] { "5", "6" }, service.QueyUsers().Select(u => u.UserId));
            LocalScreenUser user = service.QueryUserByUserId(5);
            // All optional fields of user 5 come back as they were stored.
            Assert.Equal(new[] { "Zhang San", "zs", "h5", "139" }, new[] { user.UserRealName, user.FullName, user.HeadImgUrl, user.PhoneNumber });

            Assert.True(service.DeleteUsers());
            Assert.Empty(service.QueyUsers());
        }

        [Fact]
        public void WinnersAreRecordedListedAndDeleted()
        {
            SQliteTaskService service = Open();
            Assert.True(service.InsertPrizeUsers(new[] { Winner("a", "2026-01-01 10:00:00"), Winner("b", "2026-01-02 10:00:00") }));

            // The later winner comes first, because b's time is a day after a's.
            Assert.Equal(new[] { "b", "a" }, service.QueryPrizeUsers().Select(w => w.UserId));

            // Deleting by user id removes only b's row.
            Assert.True(service.DeletePrizeUserById("b"));
            Assert.Equal("a", service.QueryPrizeUsers().Single().UserId);
            Assert.True(service.DeletePrizeUsers());
            // A second delete of all winners finds nothing and reports false.
            Assert.False(service.DeletePrizeUsers());
        }

        [Fact]
        public void AWinnerWithoutATimeGetsTheTimeOfTheInsert()
        {
            SQliteTaskService service = Open();
            // before and after bracket the insert in the same fixed-width text form, so comparing
            // the strings compares the times. b has the newer time and is listed first.
            string before = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            service.InsertPrizeUsers(new[] { Winner("a", "2026-01-01 10:00:00"), Winner("b", null) });
            string after = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            List<RewardInfo> winners = service.QueryPrizeUsers();
            Assert.Equal(new[] { "b", "a" }, winners.Select(w => w.UserId));
            Assert.InRange(winners[0].RewardTime, before, after);
            Assert.Equal("2026-01-01 10:00:00", winners[1].RewardTime);
        }

        /// <summary>
        /// Screen 42 in group 1, which lists screens 42 and 43; participants p1 to p3;
        /// presets p1 and p2 for prize 1 and p3 for prize 2; p2 on screen 43's draw list; p3 has won.
        /// </summary>
        private static SQliteTaskService PresetScreen()
        {
            SQliteTaskService service = Open();
            // Group 1 is live today and lists screens 42 and 43; screen 42 below points at it
            // through RelatedGroup "1".
            service.InsertScreenGroups(new[] { Group(1, Day(0), Day(0), "42", "43") });
            service.InsertScreens(new[] { new ScreenModel { TaskId = 42, Title = "Draw", TaskSubType = 2, RelatedTask = "7", RelatedGroup = "1" } });
            service.InsertUsers(new[] { "p1", "p2", "p3" }.Select(id => new LocalScreenUser { UserId = id, ShowName = "Name " + id }).ToArray());
            Assert.True(service.InsertConspiracyUsers(new Dictionary<string, List<string>> { { "1", new List<string> { "p1", "p2" } }, { "2", new List<string> { "p3" } } }));
            service.InsertGroupPrizeWithScreenId("43", new List<string> { "p2" });
            // p3 is recorded as a winner of prize 1, with its time filled in at insert.
            service.InsertPrizeUsers(new[] { Winner("p3", null) });
            return service;
        }

        [Fact]
        public void PresetWinnersAreStoredQueriedAndDeleted()
        {
            SQliteTaskService service = PresetScreen();

            Dictionary<string, List<string>> presets = service.QueryConspiracyUsers();
            // Only prize 1 comes back; the only user preset for prize 2, p3, is also the one user
            // recorded as a winner.
            Assert.Equal(new[] { "1" }, presets.Keys);
            Assert.Equal(new List<string> { "p1", "p2" }, Sorted(presets["1"]));

            Assert.True(service.DeleteConspiracyUsers());
            Assert.Empty(service.QueryConspiracyUsers());
        }

        [Fact]
        public void PresetUsersOnTheGroupsDrawListsAreLeftOutButStillListedById()
        {
            SQliteTaskService service = PresetScreen();
            List<string> ids;

            Dictionary<string, List<LocalScreenUser>> byPrize = service.QueryConspiracyUsersDic(out ids);

            // ids lists every preset user, p3 included, even though the per-prize lists below
            // leave some out.
            Assert.Equal(new List<string> { "p1", "p2", "p3" }, Sorted(ids));
            // p2 is dropped from prize 1 because it is on screen 43's draw list, which group 1
            // brings in; p1 remains.
            Assert.Equal(new[] { "Name p1" }, byPrize["1"].Select(u => u.ShowName));
            // p3 stays under prize 2 here even though it has won.
            Assert.Equal(new[] { "Name p3" }, byPrize["2"].Select(u => u.ShowName));
            // The group's draw lists for screen 42 add up to p2 alone, taken from screen 43.
            Assert.Equal(new List<string> { "p2" }, service.QueryAllGroupPrizeUserIds("42"));

            // A screen that is not stored, has no group, or whose group is gone uses its own draw list alone.
            service.InsertScreens(new[] { new ScreenModel { TaskId = 44, Title = "Loose", TaskSubType = 2, RelatedTask = "7", RelatedGroup = "" },
                new ScreenModel { TaskId = 45, Title = "Orphan", TaskSubType = 2, RelatedTask = "7", RelatedGroup = "9" } });
            foreach (string screenId in new[] { "43", "44", "45" })
            {
                // Each screen is opened separately, so it gets its own participant and preset
                // tables holding p1 under prize 1. p1 is on no draw list, so it must come back.
                SQliteTaskService other = Open(screenId);
                other.InsertUsers(new[] { new LocalScreenUser { UserId = "p1", ShowName = "Name p1" } });
                other.InsertConspiracyUsers(new Dictionary<string, List<string>> { { "1", new List<string> { "p1" } } });
                Assert.Equal(new[] { "Name p1" }, other.QueryConspiracyUsersDic(out ids)["1"].Select(u => u.ShowName));
            }
        }

        [Fact]
        public void AGroupThatDoesNotListTheScreenLeavesOnlyTheScreensOwnDrawList()
        {
            SQliteTaskService service = PresetScreen();
            // Group 1 now lists only screen 43, so screen 42 no longer takes that group's lists,
            // and p1 goes onto 42's own list.
            service.UpdateGroupScreenTaskIds("43", "1");
            service.InsertGroupPrizeWithScreenId("42", new List<string> { "p1" });
            List<string> ids;

            Assert.Equal(new List<string> { "p1" }, service.QueryAllGroupPrizeUserIds("42"));
            // p1 is dropped because it is on the screen's own list. p2, on screen 43's list, is
            // kept because the group no longer applies to screen 42.
            Assert.Equal(new[] { "Name p2" }, service.QueryConspiracyUsersDic(out ids)["1"].Select(u => u.ShowName));
        }
    }
}
