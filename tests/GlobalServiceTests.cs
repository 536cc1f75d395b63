/*
 * Checks how SQliteGlobalService stores accounts, per-task checkpoints and settings. Each test
 * runs on the empty folder that ServiceTestBase prepares, with Global already open. The first test
 * opens a second instance on the same folder and expects it to see the first instance's data.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using WeiXinScreen;
using WeiXinScreen.Models;
using Xunit;

namespace WeiXinScreen.Tests
{
    public class GlobalServiceTests : ServiceTestBase
    {
        /// <summary>
        /// Returns a new object on each call, so a test that changes the returned user cannot
        /// affect another test.
        /// </summary>
        private static UserDefine NewUser()
        {
            return new UserDefine { Id = "u1", NickName = "Host", Phone = "13800000000", Pwd = "secret" };
        }

        [Fact]
        public void OpeningWritesTheSettingsAndASecondInstanceSeesTheFirstOnesData()
        {
            Assert.True(File.Exists(SQLiteDBHelper.ConfigPath));
            // Reads the static field directly and expects opening Global to have filled it.
            Assert.False(string.IsNullOrEmpty(SQliteGlobalService._serviceAddress));
            Assert.True(Global.InsertUser(NewUser()));

            SQliteGlobalService second = new SQliteGlobalService();

            Assert.Equal("Host", second.QueryUserByTelephone("13800000000").NickName);
            // The tables and the ModelType row are made once, not again by the second instance.
            Assert.Equal(new Dictionary<string, string> { { "ModelType", "0" } }, second.QueryAllConfig());
        }

        [Fact]
        public void LocalAccountsAreStoredCheckedAndUpdated()
        {
            Assert.True(Global.InsertUser(NewUser()));
            UserDefine user = Global.QueryUserByTelephone("13800000000");
            Assert.Equal("u1", user.Id);
            Assert.Equal("secret", user.Pwd);
            Assert.True(Global.CheckUser("u1", "secret"));

            user.Pwd = "changed";
            Assert.True(Global.UpdateUser(user));
            Assert.True(Global.CheckUser("u1", "changed"));
        }

        [Fact]
        public void AWrongPasswordOrAnUnknownTelephoneFindsNoAccount()
        {
            Global.InsertUser(NewUser());

            // A known id with a wrong password gives false, and an unknown telephone gives null
            // rather than throwing.
            Assert.False(Global.CheckUser("u1", "wrong"));
            Assert.Null(Global.QueryUserByTelephone("13900000000"));
        }

        [Fact]
        public void TheCheckpointIsKeptPerTaskAndTheLastTouchedTaskIsFound()
        {
            Assert.True(Global.InsertUserPersonalized(1, "a"));
            // Sleeping just over a second puts each write in a later second than the one before,
            // so QueyUserPersonalizedByTime can tell which task was touched last.
            Thread.Sleep(1100);
            Assert.True(Global.InsertUserPersonalized(2, "b"));
            Assert.Equal(2, Global.QueyUserPersonalizedByTime().TaskId);

            Thread.Sleep(1100);
            // Updating task 1 replaces its checkpoint and also makes it the latest-touched task.
            Assert.True(Global.UpdateUserPersonalized(1, "c"));
            Assert.Equal("c", Global.QueyUserPersonalizedByTaskId(1).CheckPointId);
            Assert.Equal(1, Global.QueyUserPersonalizedByTime().TaskId);

            Thread.Sleep(1100);
            // Touching only task 2's time is enough to make it the latest task again.
            Assert.True(Global.UpdateUserPersonalizedTime(2));
            Assert.Equal(2, Global.QueyUserPersonalizedByTime().TaskId);

            // A task with no stored row gives null.
            Assert.Null(Global.QueyUserPersonalizedByTaskId(3));
        }

        [Fact]
        public void SettingsRowsStartWithModelTypeAndAreInsertedAndUpdated()
        {
            // QueryAllConfig returns a key-to-value dictionary, and on a new folder it already
            // holds ModelType with "0".
            Assert.Equal("0", Global.QueryAllConfig()["ModelType"]);

            Assert.True(Global.InsertConfig("Theme", "dark"));
            Assert.True(Global.UpdateConfig("ModelType", "1"));

            Dictionary<string, string> config = Global.QueryAllConfig();
            Assert.Equal("1", config["ModelType"]);
            Assert.Equal("dark", config["Theme"]);
        }
    }
}
