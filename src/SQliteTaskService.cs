/*
 * Keeps a per-user SQLite database on the client that caches tasks, screen groups, screen pages,
 * picture URLs and per-screen draw data for the wall display. The constructor derives the file
 * path from the service host and telephone number, creates five shared tables when the file is
 * new, and, when given a screen id, fixes the names of four tables suffixed with that id (Prize_,
 * User_, Reward_, ConspiracyUser_) and creates them if absent. Writes build one SQL text with
 * @-parameters named after the column constants and pass one or many parameter arrays to
 * SQLiteDBHelper. Reads map reader columns back onto model objects, and several of them swap
 * stored image ids for URLs from the Picture table. The per-screen methods rely on the constructor
 * having received a screen id, since that is the only place their table names are set.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

using Newtonsoft.Json;

using WeiXinScreen.Models;
using WeiXinScreen.Models.CheckInHelperModels;

namespace WeiXinScreen
{
    /// <summary>
    /// 客户端本地数据库服务
    /// </summary>
    public class SQliteTaskService
    {
        #region 全局任务表、分组表、大屏页面、图片缓存 数据表定义

        /// <summary>
        /// 全局任务表
        /// </summary>
        public const string GlobalTaskTable = "GlobalTask";
	    /// <summary>
        /// 任务Id
        /// </summary>
        public const string TaskId = "TaskId";
        /// <summary>
        /// 任务名称
        /// </summary>
        public const string TaskName = "TaskName";
        /// <summary>
        /// 开始时间
        /// </summary>
        public const string BeginTime = "BeginTime";
  	    /// <summary>
        /// 结束时间
        /// </summary>
        public const string EndTime = "EndTime";
        /// <summary>
        /// 任务内容, 按照对象 EventObj 的格式序列化获取
        /// </summary>
        public const string Contents = "Comments";


        /// <summary>
        /// 屏上分组表
        /// </summary>
        public const string ScreenGroupTable = "ScreenGroup";
	    /// <summary>
        /// 分组Id
        /// </summary>
        public const string GroupId = "GroupId";
        /// <summary>
        /// 分组标题
        /// </summary>
        public const string GroupTitle = "GroupTitle";
        /// <summary>
        /// 关联的任务Id
        /// </summary>
        public const string RelatedTaskId = "TaskId";
        /// <summary>
        /// 当前分组在大屏上关联的屏幕集合 用英文逗号连接的ID
        /// </summary>
        public const string RewardRelationTaskIds = "RewardRelationTaskIds";
        /// <summary>
        /// 分组的开始时间
        /// </summary>
        public const string GroupBeginTime = "BeginTime";
        /// <summary>
        /// 分组的结束时间
        /// </summary>
        public const string GroupEndTime = "EndTime";

        
        /// <summary>
        /// 大屏页面表
        /// </summary>
        public const string ScreenTable = "Screen";
        /// <summary>
        /// 页面Id
        /// </summary>
        public const string ScreenId = "TaskId";
        /// <summary>
        /// 页面标题
        /// </summary>
        public const string ScreenTitle = "Title";
        /// <summary>
        /// 页面类型 1 互动， 2 中奖
        /// </summary>
        public const string TaskSubType = "TaskSubType";
        /// <summary>
        /// 页面背景图片Id, 实际保存在缓存图片表
        /// </summary>
        public const string BackgroundUrl = "BackgroundUrl";
        /// <summary>
        /// 屏幕页面关联的微信互动任务ID
        /// </summary>
        public const string RelatedTask = "RelatedTask";
        /// <summary>
        /// 屏幕页面所在的分组ID, 主要用于在大屏展示时使用
        /// </summary>
        public const string RelatedGroup = "RelatedGroup";



        /// <summary>
        /// 图片缓存表
        /// </summary>
        public const string PictureTable = "Picture";
        /// <summary>
        /// 图片ID
        /// </summary>
        public const string PictureId = "Id";
        /// <summary>
        /// 图片Url
        /// </summary>
        public const string PictureUrl = "Url";

        #endregion

        #region 屏幕表定义

        /// <summary>
        /// 奖品Id
        /// </summary>
        public const string PrizeId = "Id";
        /// <summary>
        /// 奖品Title
        /// </summary>
        public const string PrizeTitle = "Title";
        /// <summary>
        /// 奖品图片
        /// </summary>
        public const string PrizeImgUrl = "ImgUrl";
        /// <summary>
        /// 奖品总数
        /// </summary>
        public const string PrizeTotal = "Total";
        /// <summary>
        /// 每次抽奖数量
        /// </summary>
        public const string PerDrawCount = "PerDrawCount";
        /// <summary>
        /// 已中奖数量
        /// </summary>
        public const string BeRewardCount = "BeRewardCount";


        /// <summary>
        /// 参与用户
        /// </summary>
        public const string UserId = "UserId";
        /// <summary>
        /// 真实姓名
        /// </summary>
        public const string UserName = "UserName";
        /// <summary>
        /// 昵称
        /// </summary>
        public const string UserNickName = "NickName";
        /// <summary>
        /// 显示名称： UserName > NickName > UserName(Sex)
        /// </summary>
        public const string ShowName = "ShowName";
        /// <summary>
        /// 头像图片
        /// </summary>
        public const string HeadImgUrl = "HeadImgUrl";
        /// <summary>
        /// 手机号码
        /// </summary>
        public const string PhoneNumber = "PhoneNumber";


        /// <summary>
        /// 中奖用户
        /// </summary>
        public const string RewardUserId = "UserId";
        /// <summary>
        /// 中奖真实姓名
        /// </summary>
        public const string RewardUserName = "UserName";
        /// <summary>
        /// 中奖昵称
        /// </summary>
        public const string RewardUserNickName = "NickName";
        /// <summary>
        /// 中奖头像图片
        /// </summary>
        public const string RewardHeadImgUrl = "HeadImgUrl";
        /// <summary>
        /// 中奖手机号码
        /// </summary>
        public const string RewardPhoneNumber = "PhoneNumber";
        /// <summary>
        /// 中奖时间
        /// </summary>
        public const string RewardTime = "RewardTime";

        #endregion

        #region 单例对象 _db、数据库文件路径 _dbPath、页面 Id _screenId

        /// <summary>
        /// 单例对象
        /// </summary>
        private SQLiteDBHelper _db;
        /// <summary>
        /// Full path of the SQLite file, fixed in the constructor; InitTaskDataBase checks it to
        /// decide whether the shared tables must be created.
        /// </summary>
        private string _dbPath;
        /// <summary>
        /// 当前大屏中页面的 Id
        /// </summary>
        private string _screenId;

        #endregion

        #region 分组抽奖名单表、每个大屏的数据表名及字段定义

        /// <summary>
        /// 分组抽奖名单表
        /// </summary>
        public string GroupPrizeTable = "GroupPrize";
        /// <summary>
        /// 名单中的用户Id
        /// </summary>
        public string GroupPrizeUserId = "UserId";
        /// <summary>
        /// 名单所属的屏幕Id
        /// </summary>
        public string GroupPrizeScreenId = "ScreenId";
        /// <summary>
        /// 是否为本地导入的名单
        /// </summary>
        public string IsLocalGroupPrize = "IsLocalGroupPrize";

        /// <summary>
        /// 大屏中奖的奖项表名
        /// </summary>
        private string _prizeTable = "";
        /// <summary>
        /// 大屏参与用户表名
        /// </summary>
        private string _userTable = "";
        /// <summary>
        /// 大屏中奖用户表名
        /// </summary>
        private string _rewardTable = "";
        /// <summary>
        /// 中奖记录Id
        /// </summary>
        public string RewardGuid = "RewardGuid";
        /// <summary>
        /// 中奖的奖品Id
        /// </summary>
        public string RewardGoodsId = "GoodsId";
        /// <summary>
        /// 中奖的奖品名称
        /// </summary>
        public string GoodsTitle = "GoodsTitle";

        /// <summary>
        /// 作弊用户表名
        /// </summary>
        private string _conspiracyUsersTable = "";
        /// <summary>
        /// 作弊用户Id
        /// </summary>
        public string ConspiracyUserId = "ConspiracyUserId";
        /// <summary>
        /// 作弊用户对应的奖品Id
        /// </summary>
        public string GoodsId = "GoodsId";

        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public SQliteTaskService(string telephone, string screenId = "")
        {
            // The service host is part of the file name, so the same telephone number gets a
            // separate database for each configured host.
            string serviceHost = SQLiteDBHelper.GetServiceConfig();
            // The host is passed through FilterInvalidFileName before it becomes part of a file
            // name. For telephone "123" the name ends in "User_123.sqlite" inside the DataBase
            // folder under DataPath.
            this._dbPath = SQLiteDBHelper.DataPath + "DataBase\\" + SQLiteDBHelper.FilterInvalidFileName(serviceHost) + "User_" + telephone + ".sqlite";

            // The helper must exist before InitTaskDataBase runs, because all table creation goes
            // through it.
            this._db = new SQLiteDBHelper(this._dbPath);
            // Shared tables are checked on every construction, before any per-screen table is
            // touched.
            this.InitTaskDataBase();

            // Without a screen id, _screenId and the four per-screen table names are not set, so
            // only the shared-table methods are usable on this instance.
            if (!string.IsNullOrEmpty(screenId))
            {          
                // Kept for QueryConspiracyUsersDic, which looks up the group draw list of this
                // same screen.
                this._screenId = screenId;
                this.InitScreenDataBase(screenId);
            }
        }

        #region 初始化数据库

        /// <summary>
        /// 数据库初始化
        /// </summary>
        private void InitTaskDataBase()
        {
            // Creation depends only on the file being absent; an existing file is taken to hold
            // all five shared tables and is not inspected.
            if (!File.Exists(this._dbPath))
            {
                //创建数据库文件
                SQLiteDBHelper.CreateDB(this._dbPath);

                #region 全局任务表

                // Comments holds the whole EventObj as JSON (see Contents); the other columns
                // repeat the flat fields that QueryGlobalTasks reads without parsing the JSON.
                string createSql = "CREATE TABLE GlobalTask(" +
                                    "TaskId integer NOT NULL PRIMARY KEY," +
                                    "TaskName varchar(200)," +
                                    "BeginTime varchar(50)," +
                                    "EndTime varchar(50)," +
                                    "Comments varchar(5000) )";
                this._db.ExecuteNonQuery(createSql, null);

                #endregion

                #region 屏幕分组表

                // TaskId links each group to a global task and is the filter of QueryScreenGroups
                // and DeleteGroups; RewardRelationTaskIds stores the group's screen ids as one
                // comma-joined string.
                createSql = "CREATE TABLE ScreenGroup(" +
                                    "GroupId integer NOT NULL PRIMARY KEY," +
                                    "GroupTitle varchar(200)," +
                                    "TaskId  integer NOT NULL," +
                                    "RewardRelationTaskIds varchar(500)," +
                                    "BeginTime varchar(50)," +
                                    "EndTime varchar(50))";
                this._db.ExecuteNonQuery(createSql, null);

                #endregion

                #region 大屏页面表

                // The TaskId column here is the page's own id (ScreenId maps to it), RelatedTask
                // holds the wall task id that QueryScreens and DeleteScreenps filter on, and
                // RelatedGroup holds the group id read by QueryAllGroupPrizeUserIds.
                createSql = "CREATE TABLE Screen(" +
                                    "TaskId integer NOT NULL PRIMARY KEY," +
                                    "Title varchar(200)," +
                                    "TaskSubType  integer NOT NULL," +
                                    "BackgroundUrl varchar(500)," +
                                    "RelatedTask varchar(50)," +
                                    "RelatedGroup varchar(50))";
                this._db.ExecuteNonQuery(createSql, null);

                #endregion

                #region 图片缓存表

                // Picture ids are text keys, matched against the image columns of the other tables
                // when reads resolve them to URLs.
                createSql = "CREATE TABLE Picture(Id varchar(200) NOT NULL PRIMARY KEY, " +
                                    " Url varchar(100) )";
                this._db.ExecuteNonQuery(createSql, null);

                #endregion

                #region 微信屏幕中选中的分组内所有用户

                // The key covers screen, user and the local flag together, so one user can have
                // two rows for the same screen: one imported locally (true) and one from the
                // online group (false). The user id queries collapse such doubles.
                createSql = "CREATE TABLE " + GroupPrizeTable + "(" + GroupPrizeScreenId + " varchar(20) NOT NULL , " +
                    GroupPrizeUserId + " varchar(50) NOT NULL , " + IsLocalGroupPrize + " bool , PRIMARY KEY (" +
                    GroupPrizeScreenId + ", " + GroupPrizeUserId + ", " + IsLocalGroupPrize + " ))";
                this._db.ExecuteNonQuery(createSql, null);
                #endregion
            }
        }

        /// <summary>
        /// 操作前的最后检查：如若大屏表不存在则创建
        /// </summary>
        private void InitScreenDataBase(string screenId)
        {
            // Table names are built by plain concatenation with the screen id, e.g. screen "42"
            // gives Prize_42, User_42, Reward_42 and ConspiracyUser_42.
            this._prizeTable = "Prize_" + screenId;
            this._userTable = "User_" + screenId;
            this._rewardTable = "Reward_" + screenId;
            this._conspiracyUsersTable = "ConspiracyUser_" + screenId;
            // Only the prize table is probed; when it exists the other three are assumed to exist
            // as well and none of the four is created.
            if (!this._db.IsExistTable(this._prizeTable))
            {
                #region 大屏中奖的奖项表

                // Id is the prize id; BeRewardCount starts from what InsertPrizes writes and is
                // then changed by the UpdatePrizeBeRewardCount overloads.
                string createSql = "CREATE TABLE " + this._prizeTable + "(" +
                                    "Id integer NOT NULL PRIMARY KEY," +
                                    "Title varchar(200)," +
                                    "ImgUrl varchar(500)," +
                                    "Total integer NOT NULL," +
                                    "PerDrawCount integer NOT NULL," +
                                    "BeRewardCount integer NOT NULL )";
                this._db.ExecuteNonQuery(createSql, null);

                #endregion

                #region 大屏参与用户表

                // UserId is the key, so each participant appears once per screen. HeadImgUrl may
                // hold a picture id or a URL; QueyUsers resolves it.
                createSql = "CREATE TABLE " + this._userTable + "(" +
                                    "UserId varchar(50) NOT NULL PRIMARY KEY," +
                                    "UserName varchar(200)," +
                                    "NickName varchar(200)," +
                                    "ShowName varchar(200)," +
                                    "HeadImgUrl varchar(500)," +
                                    "PhoneNumber varchar(20) )";
                this._db.ExecuteNonQuery(createSql, null);

                #endregion

                #region 大屏中奖用户表

                // Each reward has its own RewardGuid key and UserId is not unique, so one user can
                // hold several reward rows; RewardTime is text so QueryPrizeUsers can sort on it.
                createSql = "CREATE TABLE " + this._rewardTable + "(" + 
                                    this.RewardGuid + " varchar(50) NOT NULL PRIMARY KEY," +
                                    this.RewardGoodsId + " varchar(200)," +
                                    this.GoodsTitle + " varchar(200)," +
                                    "UserId varchar(50)," +
                                    "UserName varchar(200)," +
                                    "NickName varchar(200)," +
                                    "HeadImgUrl varchar(500)," +
                                    "PhoneNumber varchar(20)," +
                                    "RewardTime varchar(100) )";
                this._db.ExecuteNonQuery(createSql, null);

                #endregion

                #region 作弊用户表

                // The pair of user and goods id is the key, so a user may be bound to several
                // prizes but to the same prize only once.
                createSql = "CREATE TABLE " + this._conspiracyUsersTable + "(" +
                    this.ConspiracyUserId + " varchar(50) NOT NULL," + this.GoodsId + " varchar(50) NOT NULL, " +
                    "PRIMARY KEY (" + this.ConspiracyUserId + ", " + this.GoodsId + "))";
                this._db.ExecuteNonQuery(createSql, null);
                #endregion
            }
        }

        #endregion

        #endregion

        #region 全局任务表 SQL 操作

        /// <summary>
        /// 插入全局任务列表数据 Insert Global Tasks
        /// </summary>
        public bool InsertGlobalTasks(EventObj[] eventObjs)
        {
            // The SQL is built once and reused for every item: the column list, then values named
            // @ plus the same constant, e.g. @TaskId, @TaskName. Parameter names below must match
            // these exactly.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" insert into {0} ( ", GlobalTaskTable);
            strSql.AppendFormat("{0}, ", TaskId);
            strSql.AppendFormat("{0}, ", TaskName);
            strSql.AppendFormat("{0}, ", BeginTime);
            strSql.AppendFormat("{0}, ", EndTime);
            strSql.AppendFormat("{0} ", Contents);
            strSql.AppendFormat(" ) values ( ");
            strSql.AppendFormat("{0}{1},", "@", TaskId);
            strSql.AppendFormat("{0}{1},", "@", TaskName);
            strSql.AppendFormat("{0}{1},", "@", BeginTime);
            strSql.AppendFormat("{0}{1},", "@", EndTime);
            strSql.AppendFormat("{0}{1}) ", "@", Contents);

            // One parameter array per task; the helper runs the same SQL once for each array.
            List<SQLiteParameter[]> parametersList = new List<SQLiteParameter[]>();
            foreach (EventObj item in eventObjs)
            {
                List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                parameters.Add(new SQLiteParameter(TaskId, DbType.Int32));
                parameters.Add(new SQLiteParameter(TaskName, DbType.String));
                parameters.Add(new SQLiteParameter(BeginTime, DbType.String));
                parameters.Add(new SQLiteParameter(EndTime, DbType.String));
                parameters.Add(new SQLiteParameter(Contents, DbType.String));

                // Indexes follow the order the parameters were added above; the names, not the
                // positions, bind them into the SQL.
                parameters[0].Value = item.Id;
                parameters[1].Value = item.Title;
                parameters[2].Value = item.BeginTime;
                parameters[3].Value = item.EndTime;
                // The full object is stored as JSON so QueryGlobalTaskByTaskId can restore every
                // field, not only the four flat columns.
                parameters[4].Value = JsonConvert.SerializeObject(item);

                parametersList.Add(parameters.ToArray());
            }

            // A TaskId that is already stored collides with the primary key, so reloading the same
            // tasks needs DeleteGlobalTasks first. The result is the helper's return compared with
            // zero.
            return this._db.ExecuteBatchNonQuery(strSql.ToString(), parametersList) > 0;
        }

        /// <summary>
        /// 删除全局任务列表数据 Delete Global Tasks
        /// </summary>
        public bool DeleteGlobalTasks()
        {
            // The parameter list stays empty; an empty array is passed because the statement binds
            // nothing.
            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();

            // No where clause: every global task row is removed.
            strSql.AppendFormat(" delete from {0} ", GlobalTaskTable);
            return this._db.ExecuteNonQuery(strSql.ToString(), parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 查询全局任务列表数据 Query Global Tasks , 目前只显示最近五条记录
        /// </summary>
        public List<EventObj> QueryGlobalTasks()
        {
            // Returns an empty list when nothing is stored or the reader is null.
            List<EventObj> tasks = new List<EventObj>();

            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("select * from {0}", GlobalTaskTable);
            // BeginTime is text, so rows are ordered as strings; with a year-first form such as
            // yyyy-MM-dd that equals date order. 'limit 0,5' means offset 0 and at most five rows.
            strSql.AppendFormat(" order by {0} desc limit 0,5 ", BeginTime);

            using (SQLiteDataReader dr = this._db.ExecuteReader(strSql.ToString(), null))
            {
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        // Only the four flat columns are mapped; the JSON column is not parsed, so
                        // any other EventObj field keeps its default here.
                        EventObj current = new EventObj();
                        // The id goes through ToString and Convert.ToInt32; the column is NOT NULL
                        // PRIMARY KEY, so every row has one.
                        current.Id = Convert.ToInt32(dr[TaskId].ToString());
                        current.Title = dr[TaskName].ToString();
                        current.BeginTime = dr[BeginTime].ToString();
                        current.EndTime = dr[EndTime].ToString();

                        tasks.Add(current);
                    }
                }
            }

            return tasks;
        }

        /// <summary>
        /// 根据 Id 获取任务信息
        /// </summary>
        /// <returns>Id是唯一标志不需要再判断时间匹配情况</returns>
        public EventObj QueryGlobalTaskByTaskId(int id)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" select * from {0}", GlobalTaskTable);
            // The integer id is written straight into the SQL text instead of being bound; as an
            // int it renders as digits only, e.g. ' where  TaskId=7'.
            strSql.AppendFormat(" where  {0}={1}", TaskId, id);
            using (SQLiteDataReader dr = this._db.ExecuteReader(strSql.ToString(), null))
            {
                if (dr != null)
                {
                    // The loop body returns on the first row, so at most one row is read; the key
                    // is unique anyway.
                    while (dr.Read())
                    {
                        string content = dr[Contents].ToString();
                        // The object comes entirely from the JSON in the Comments column, not from
                        // the flat columns.
                        EventObj current = JsonConvert.DeserializeObject<EventObj>(content);
                        return current;
                    }
                }
            }

            // Null when no row matches or the reader is null.
            return null;
        }

        #endregion

        #region 分组表 SQL 操作

        /// <summary>
        /// 插入分组表列表数据 Insert Screen Groups
        /// </summary>
        public bool InsertScreenGroups(ScreenGroup[] groupObjs)
        {
            // Same build pattern as InsertGlobalTasks; the group's related task goes into the
            // TaskId column.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" insert into {0} ( ", ScreenGroupTable);
            strSql.AppendFormat("{0}, ", GroupId);
            strSql.AppendFormat("{0}, ", GroupTitle);
            strSql.AppendFormat("{0}, ", TaskId);
            strSql.AppendFormat("{0}, ", RewardRelationTaskIds);
            strSql.AppendFormat("{0}, ", BeginTime);
            strSql.AppendFormat("{0} ", EndTime);
            strSql.AppendFormat(" ) values ( ");
            strSql.AppendFormat("{0}{1},", "@", GroupId);
            strSql.AppendFormat("{0}{1},", "@", GroupTitle);
            strSql.AppendFormat("{0}{1},", "@", TaskId);
            strSql.AppendFormat("{0}{1},", "@", RewardRelationTaskIds);
            strSql.AppendFormat("{0}{1},", "@", BeginTime);
            strSql.AppendFormat("{0}{1}) ", "@", EndTime);

            List<SQLiteParameter[]> parametersList = new List<SQLiteParameter[]>();

            foreach (ScreenGroup item in groupObjs)
            {
                List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                parameters.Add(new SQLiteParameter(GroupId, DbType.Int32));
                parameters.Add(new SQLiteParameter(GroupTitle, DbType.String));
                parameters.Add(new SQLiteParameter(TaskId, DbType.Int32));
                parameters.Add(new SQLiteParameter(RewardRelationTaskIds, DbType.String));
                parameters.Add(new SQLiteParameter(BeginTime, DbType.String));
                parameters.Add(new SQLiteParameter(EndTime, DbType.String));

                // The screen id list is flattened, e.g. ["11","12"] becomes "11,12";
                // QueryScreenGroups and QueryGroupByGroupId split it back on commas.
                string screenIds = string.Join(",", item.RewardRelationTaskIds);

                parameters[0].Value = item.Id;
                parameters[1].Value = item.Title;
                // RelatedTaskId is bound to the parameter named TaskId, the column that
                // QueryScreenGroups and DeleteGroups filter on.
                parameters[2].Value = item.RelatedTaskId;
                parameters[3].Value = screenIds;
                parameters[4].Value = item.BeginTime;
                parameters[5].Value = item.EndTime;

                parametersList.Add(parameters.ToArray());
            }

            return this._db.ExecuteBatchNonQuery(strSql.ToString(), parametersList) > 0;
        }

        /// <summary>
        /// 根据屏幕任务Id删除一组屏幕页面 Delete Screen Groups
        /// </summary>
        public bool DeleteGroups(int taskId)
        {
            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();

            strSql.AppendFormat(" delete from {0} ", ScreenGroupTable);
            // Format arguments are used out of order: {1} is the column and {0} the @ sign, giving
            // ' where TaskId=@TaskId '.
            strSql.AppendFormat(" where {1}={0}{1} ", "@", TaskId);

            parameters.Add(new SQLiteParameter(TaskId, DbType.Int32));
            parameters[0].Value = taskId;

            // Removes every group of that task at once.
            return this._db.ExecuteNonQuery(strSql.ToString(), parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 根据任务Id查询分组列表数据 Query Screen Groups
        /// </summary>
        public List<ScreenGroup> QueryScreenGroups(int taskId)
        {
            // Groups of the task come back in BeginTime descending order, and each row is then
            // kept only if the current time falls in its date window.
            List<ScreenGroup> grouplist = new List<ScreenGroup>();

            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();

            strSql.AppendFormat("select * from {0}", ScreenGroupTable);
            strSql.AppendFormat(" where {1}={0}{1} ", "@", TaskId);
            strSql.AppendFormat(" order by {0} desc", BeginTime);

            parameters.Add(new SQLiteParameter(TaskId, DbType.Int32));
            parameters[0].Value = taskId;

            #region 日期格式

            // The pattern is handed to Convert.ToDateTime below so that year-month-day text is
            // parsed with this format provider rather than the machine's current culture.
            DateTimeFormatInfo dtFormat = new DateTimeFormatInfo();
            dtFormat.ShortDatePattern = "yyyy-MM-dd"; //年-月-日
            #endregion
            using (SQLiteDataReader dr = this._db.ExecuteReader(strSql.ToString(), parameters.ToArray()))
            {
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        ScreenGroup current = new ScreenGroup();
                        current.Id = Convert.ToInt32(dr[GroupId].ToString());
                        current.Title = dr[GroupTitle].ToString();
                        current.RelatedTaskId = Convert.ToInt32(dr[TaskId].ToString());
                        // An empty stored string splits into a list holding one empty entry, not
                        // an empty list.
                        current.RewardRelationTaskIds = dr[RewardRelationTaskIds].ToString().Split(',').ToList();
                        current.BeginTime = dr[BeginTime].ToString();
                        current.EndTime = dr[EndTime].ToString();
                        // Now is taken as UTC plus eight hours, a fixed offset that does not
                        // follow the machine's time zone; it is recomputed for each row.
                        DateTime nowTime = DateTime.UtcNow.AddHours(8);
                        DateTime beginTime = new DateTime();
                        DateTime endTime = new DateTime();
                        // A group missing either time is skipped and never returned. Text that
                        // Convert.ToDateTime cannot parse raises an exception out of this method.
                        if (!string.IsNullOrEmpty(current.EndTime) && !string.IsNullOrEmpty(current.BeginTime))
                        {
                            beginTime = Convert.ToDateTime(current.BeginTime, dtFormat);
                            endTime = Convert.ToDateTime(current.EndTime, dtFormat);
                            // Makes the end date inclusive: an end day of the 3rd, parsed as
                            // midnight starting that day, becomes midnight starting the 4th.
                            endTime = endTime.AddDays(1);
                            // Kept when begin <= now < end plus one day; with begin on the 1st and
                            // end on the 3rd, the group is listed from 00:00 on the 1st until just
                            // before 00:00 on the 4th.
                            if (DateTime.Compare(endTime, nowTime) > 0 && DateTime.Compare(nowTime, beginTime) >= 0)
                            {
                                grouplist.Add(current);
                            }
                        }

                    }
                }
            }
            // Rows outside their window are dropped without notice, so the list can be empty even
            // when the task has groups.
            return grouplist;
        }

        /// <summary>
        /// 根据分组Id查询分组数据
        /// </summary>
        /// <returns>Id是唯一标志不需要再判断时间匹配情况</returns>
        /// <param name="id">分组Id</param>
        public ScreenGroup QueryGroupByGroupId(int id)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" select * from {0}", ScreenGroupTable);
            // The integer id is formatted into the SQL text; the row is mapped as in
            // QueryScreenGroups but with no date window check.
            strSql.AppendFormat(" where  {0}={1}", GroupId, id);
            using (SQLiteDataReader dr = this._db.ExecuteReader(strSql.ToString(), null))
            {
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        ScreenGroup current = new ScreenGroup();
                        current.Id = Convert.ToInt32(dr[GroupId].ToString());
                        current.Title = dr[GroupTitle].ToString();
                        current.RelatedTaskId = Convert.ToInt32(dr[TaskId].ToString());
                        current.RewardRelationTaskIds = dr[RewardRelationTaskIds].ToString().Split(',').ToList();
                        current.BeginTime = dr[BeginTime].ToString();
                        current.EndTime = dr[EndTime].ToString();
                        // Returns on the first row; GroupId is the primary key, so there is at
                        // most one.
                        return current;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 根据分组Id修改分组中的屏幕 Id ，既是一个分组可以生成多个屏幕
        /// </summary>
        public bool UpdateGroupScreenTaskIds(string ids, string groupId)
        {
            // ids must already be comma-joined, the same form InsertScreenGroups writes, so later
            // reads split it back into screen ids.
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            StringBuilder strSql = new StringBuilder();

            strSql.AppendFormat(" update {0} set ", ScreenGroupTable);
            // Both placeholders are @ plus the column name, so the parameters bind by name and the
            // order in which they are added below does not matter.
            strSql.AppendFormat(" {0}={1}{0} ", RewardRelationTaskIds, "@");
            strSql.AppendFormat(" where {0}={1}{0} ", GroupId, "@");

            parameters.Add(new SQLiteParameter(GroupId, DbType.Int32));
            parameters.Add(new SQLiteParameter(RewardRelationTaskIds, DbType.String));
            parameters[0].Value = groupId;
            parameters[1].Value = ids;

            return this._db.ExecuteNonQuery(strSql.ToString(), parameters.ToArray()) > 0;
        }

        #endregion

        #region 大屏页面表 SQL 操作

        /// <summary>
        /// 插入大屏每一页数据实体列表 Insert Screens
        /// </summary>
        public bool InsertScreens(ScreenModel[] screenObjs)
        {
            // Same pattern; each ScreenModel's TaskId fills the primary key column, while
            // RelatedTask and RelatedGroup tie the page to its wall task and group.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" insert into {0} ( ", ScreenTable);
            strSql.AppendFormat("{0}, ", TaskId);
            strSql.AppendFormat("{0}, ", ScreenTitle);
            strSql.AppendFormat("{0}, ", TaskSubType);
            strSql.AppendFormat("{0}, ", BackgroundUrl);
            strSql.AppendFormat("{0}, ", RelatedTask);
            strSql.AppendFormat("{0} ", RelatedGroup);
            strSql.AppendFormat(" ) values ( ");
            strSql.AppendFormat("{0}{1},", "@", TaskId);
            strSql.AppendFormat("{0}{1},", "@", ScreenTitle);
            strSql.AppendFormat("{0}{1},", "@", TaskSubType);
            strSql.AppendFormat("{0}{1},", "@", BackgroundUrl);
            strSql.AppendFormat("{0}{1},", "@", RelatedTask);
            strSql.AppendFormat("{0}{1}) ", "@", RelatedGroup);

            List<SQLiteParameter[]> parametersList = new List<SQLiteParameter[]>();
            foreach (ScreenModel item in screenObjs)
            {
                List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                parameters.Add(new SQLiteParameter(TaskId, DbType.Int32));
                parameters.Add(new SQLiteParameter(ScreenTitle, DbType.String));
                parameters.Add(new SQLiteParameter(TaskSubType, DbType.Int32));
                parameters.Add(new SQLiteParameter(BackgroundUrl, DbType.String));
                parameters.Add(new SQLiteParameter(RelatedTask, DbType.String));
                parameters.Add(new SQLiteParameter(RelatedGroup, DbType.String));

                parameters[0].Value = item.TaskId;
                parameters[1].Value = item.Title;
                parameters[2].Value = item.TaskSubType;
                parameters[3].Value = item.BackgroundUrl;
                parameters[4].Value = item.RelatedTask;
                parameters[5].Value = item.RelatedGroup;

                parametersList.Add(parameters.ToArray());
            }

            // A page id already stored collides with the primary key; DeleteScreenps can clear a
            // wall task's pages before they are inserted again.
            return this._db.ExecuteBatchNonQuery(strSql.ToString(), parametersList) > 0;
        }

        /// <summary>
        /// 删除微信大屏关联的屏幕 Delete Screens
        /// 微信大屏关联的屏幕应该在大屏完成退出操作或者再次进入大屏的时候就刷新id为微信大屏ID的记录
        /// </summary>
        public bool DeleteScreenps(int taskId)
        {
            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();

            strSql.AppendFormat(" delete from {0} ", ScreenTable);
            // Filters on RelatedTask, the owning wall task, not on the page id, so every page of
            // that task is removed together.
            strSql.AppendFormat(" where {1}={0}{1} ", "@", RelatedTask);

            parameters.Add(new SQLiteParameter(RelatedTask, DbType.Int32));
            parameters[0].Value = taskId;

            return this._db.ExecuteNonQuery(strSql.ToString(), parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 根据微信大屏ID查询屏幕列表 Query Screen
        /// </summary>
        public List<ScreenModel> QueryScreens(int taskId)
        {
            List<ScreenModel> screenlist = new List<ScreenModel>();

            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();

            strSql.AppendFormat("select * from {0}", ScreenTable);
            // Selects every page whose RelatedTask matches the wall task id.
            strSql.AppendFormat(" where {1}={0}{1} ", "@", RelatedTask);

            parameters.Add(new SQLiteParameter(RelatedTask, DbType.Int32));
            parameters[0].Value = taskId;

            using (SQLiteDataReader dr = this._db.ExecuteReader(strSql.ToString(), parameters.ToArray()))
            {
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        ScreenModel current = new ScreenModel();
                        // ScreenId and TaskId name the same column, the page's own id.
                        current.TaskId = Convert.ToInt32(dr[ScreenId].ToString());
                        current.Title = dr[ScreenTitle].ToString();
                        current.TaskSubType = Convert.ToInt32(dr[TaskSubType].ToString());
                        // BackgroundUrl is returned as stored, without lookup in the picture
                        // cache; QueryScreenByScreenId does resolve it.
                        current.BackgroundUrl = dr[BackgroundUrl].ToString();
                        current.RelatedTask = dr[RelatedTask].ToString();
                        current.RelatedGroup = dr[RelatedGroup].ToString();

                        screenlist.Add(current);
                    }
                }
            }

            return screenlist;
        }

        /// <summary>
        /// 根据大屏中屏幕ID查询该屏的屏幕数据
        /// </summary>
        /// <param name="id">屏幕ID</param>
        public ScreenModel QueryScreenByScreenId(string id)
        {
            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            strSql.AppendFormat(" select * from {0}", ScreenTable);
            // The id arrives as a string and is bound as a text parameter named @TaskId against
            // the page's key column.
            strSql.AppendFormat(" where  {0}={1}{0}", TaskId, "@");

            parameters.Add(new SQLiteParameter(TaskId, DbType.String));
            parameters[0].Value = id;

            using (SQLiteDataReader dr = this._db.ExecuteReader(strSql.ToString(), parameters.ToArray()))
            {
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        // The picture cache is loaded only once a matching row is found, just
                        // before the result is built.
                        Dictionary<string, string> imgs = this.QueryPictures();

                        ScreenModel current = new ScreenModel();
                        current.TaskId = Convert.ToInt32(dr[ScreenId].ToString());
                        current.Title = dr[ScreenTitle].ToString();
                        current.TaskSubType = Convert.ToInt32(dr[TaskSubType].ToString());
                        string pictureId = dr[BackgroundUrl].ToString();
                        // A stored picture id found in the cache is swapped for its URL; otherwise
                        // the raw value is returned, which may already be a URL or be empty.
                        current.BackgroundUrl = (!string.IsNullOrEmpty(pictureId) && imgs.ContainsKey(pictureId)) ? imgs[pictureId] : pictureId;
                        current.RelatedTask = dr[RelatedTask].ToString();
                        current.RelatedGroup = dr[RelatedGroup].ToString();
                        return current;
                    }
                }
            }

            // Null when no page has this id or the reader is null.
            return null;
        }

        #endregion

        #region 图片缓存表 SQL 操作

        /// <summary>
        /// 插入图片缓存数据 Insert Picture
        /// </summary>
        public bool InsertPicture(PictureModel[] prctureModels)
        {
            // Batch insert with one parameter array per model and the same SQL for all; an id
            // already cached collides with the primary key, and UpdatePicture changes such an
            // entry instead.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" insert into {0} ( ", PictureTable);
            strSql.AppendFormat("{0}, ", PictureId);
            strSql.AppendFormat("{0} ", PictureUrl);
            strSql.AppendFormat(" ) values ( ");
            strSql.AppendFormat("{0}{1}, ", "@", PictureId);
            strSql.AppendFormat("{0}{1}) ", "@", PictureUrl);

            List<SQLiteParameter[]> parametersList = new List<SQLiteParameter[]>();
            foreach (PictureModel item in prctureModels)
            {
                List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                parameters.Add(new SQLiteParameter(PictureId, DbType.String));
                parameters.Add(new SQLiteParameter(PictureUrl, DbType.String));

                parameters[0].Value = item.PictureId;
                parameters[1].Value = item.PictureUrl;

                parametersList.Add(parameters.ToArray());
            }

            return this._db.ExecuteBatchNonQuery(strSql.ToString(), parametersList) > 0;
        }

        /// <summary>
        /// 插入单条图片缓存数据
        /// </summary>
        public bool InsertPicture(string pictureId, string pictureUrl)
        {
            // Single-row form of the same insert, run through ExecuteNonQuery rather than the
            // batch call.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" insert into {0} ( ", PictureTable);
            strSql.AppendFormat("{0}, ", PictureId);
            strSql.AppendFormat("{0} ", PictureUrl);
            strSql.AppendFormat(" ) values ( ");
            strSql.AppendFormat("{0}{1}, ", "@", PictureId);
            strSql.AppendFormat("{0}{1}) ", "@", PictureUrl);

            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            parameters.Add(new SQLiteParameter(PictureId, DbType.String));
            parameters.Add(new SQLiteParameter(PictureUrl, DbType.String));

            parameters[0].Value = pictureId;
            parameters[1].Value = pictureUrl;

            return this._db.ExecuteNonQuery(strSql.ToString(), parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 更新图片缓存数据（很少会更新图片）
        /// </summary>
        public bool UpdatePicture(string pictureId, string pictureUrl)
        {
            StringBuilder strSql = new StringBuilder();

            // Builds ' update Picture set Url=@Url  where Id=@Id '; only the URL changes, and the
            // id selects the row.
            strSql.AppendFormat(" update {0} set ", PictureTable);
            strSql.AppendFormat("{0}={1}{0} ", PictureUrl, "@");
            strSql.AppendFormat(" where ");
            strSql.AppendFormat("{0}={1}{0} ", PictureId, "@");

            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            parameters.Add(new SQLiteParameter(PictureId, DbType.String));
            parameters.Add(new SQLiteParameter(PictureUrl, DbType.String));

            parameters[0].Value = pictureId;
            parameters[1].Value = pictureUrl;

            return this._db.ExecuteNonQuery(strSql.ToString(), parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 查询图片缓存表，以图片Id为键
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> QueryPictures()
        {
            // Builds an id-to-URL map of the whole picture cache, which QueryScreenByScreenId,
            // QueryPrizes, QueyUsers and QueryConspiracyUsersDic use to resolve image columns.
            Dictionary<string, string> imgs = new Dictionary<string, string>();

            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" select * from {0} ", PictureTable);

            using (SQLiteDataReader dr = this._db.ExecuteReader(strSql.ToString(), null))
            {
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        string id = dr[PictureId].ToString();
                        string url = dr[PictureUrl].ToString();
                        // Guards Dictionary.Add, which throws on a repeated key; the first URL
                        // read for an id wins.
                        if (!imgs.ContainsKey(id))
                        {
                            imgs.Add(id, url);
                        }
                    }
                }
            }

            return imgs;
        }
        #endregion

        #region 微信页面关联的分组下关联的屏幕名单 SQL 操作

        /// <summary>
        /// 插入分组抽奖名单数据 Insert Group Prize
        /// 1.此功能就是保存本地查询的数据 目的就是还原显示出来的就是导入保存数据列表
        /// 2.分组列表数据走这个以外的代码导入
        /// </summary>
        public bool InsertGroupPrize(Dictionary<string, List<string>> userObjs, string screenId)
        {
            // The SQL names the columns as ScreenId, IsLocalGroupPrize, UserId while the
            // parameters are added in another order; binding is by name, so the order does not
            // matter.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" insert into {0} ( ", GroupPrizeTable);
            strSql.AppendFormat("{0}, ", GroupPrizeScreenId);
            strSql.AppendFormat("{0}, ", IsLocalGroupPrize);
            strSql.AppendFormat("{0} ", GroupPrizeUserId);
            strSql.AppendFormat(" ) values ( ");
            strSql.AppendFormat("{0}{1},", "@", GroupPrizeScreenId);
            strSql.AppendFormat("{0}{1},", "@", IsLocalGroupPrize);
            strSql.AppendFormat("{0}{1}) ", "@", GroupPrizeUserId);

            List<SQLiteParameter[]> parametersList = new List<SQLiteParameter[]>();
            // Keys are screen ids and values their user ids; every screen-user pair becomes one
            // row.
            foreach (KeyValuePair<string, List<string>> item in userObjs)
            {
                string screenIdStr = item.Key;
                List<string> userIds = item.Value;
                foreach (string userId in userIds)
                {
                    List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                    parameters.Add(new SQLiteParameter(GroupPrizeScreenId, DbType.String));
                    parameters.Add(new SQLiteParameter(GroupPrizeUserId, DbType.String));
                    parameters.Add(new SQLiteParameter(IsLocalGroupPrize, DbType.Boolean));
                    parameters[0].Value = screenIdStr;
                    parameters[1].Value = userId;
                    // The local flag is true only for the entry whose key equals screenId. E.g.
                    // {"5":[a,b], "7":[c]} with screenId "7" yields rows (5,a,false), (5,b,false)
                    // and (7,c,true).
                    parameters[2].Value = screenIdStr.Equals(screenId);

                    parametersList.Add(parameters.ToArray());
                }
            }

            // Repeating a (screen, user, flag) triple collides with the composite key.
            return this._db.ExecuteBatchNonQuery(strSql.ToString(), parametersList) > 0;
        }

        /// <summary>
        /// 按屏幕Id插入本地导入的名单用户
        /// </summary>
        public bool InsertGroupPrizeWithScreenId(string screenId, List<string> userIds)
        {
            // Same insert as InsertGroupPrize, but every row is marked as locally imported.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" insert into {0} ( ", GroupPrizeTable);
            strSql.AppendFormat("{0}, ", GroupPrizeScreenId);
            strSql.AppendFormat("{0}, ", IsLocalGroupPrize);
            strSql.AppendFormat("{0} ", GroupPrizeUserId);
            strSql.AppendFormat(" ) values ( ");
            strSql.AppendFormat("{0}{1},", "@", GroupPrizeScreenId);
            strSql.AppendFormat("{0}{1},", "@", IsLocalGroupPrize);
            strSql.AppendFormat("{0}{1}) ", "@", GroupPrizeUserId);

            List<SQLiteParameter[]> parametersList = new List<SQLiteParameter[]>();
            foreach (string userId in userIds)
            {
                List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                parameters.Add(new SQLiteParameter(GroupPrizeScreenId, DbType.String));
                parameters.Add(new SQLiteParameter(GroupPrizeUserId, DbType.String));
                parameters.Add(new SQLiteParameter(IsLocalGroupPrize, DbType.Boolean));
                parameters[0].Value = screenId;
                parameters[1].Value = userId;
                parameters[2].Value = true;

                parametersList.Add(parameters.ToArray());
            }

            return this._db.ExecuteBatchNonQuery(strSql.ToString(), parametersList) > 0;
        }

        /// <summary>
        /// 点击【导入数据】(就删除原来微信导入的等下一次一起重新导入，保证数据正确性) 本地导入的所有数据保留下来
        /// 1.它只删除微信屏幕保存的导入数据 所有数据保存的就是导入的数据
        /// 2.删除的时候有本地导入的数据的时候会先删除本地导入的那些数据：点击继续导入操作（已经产生中奖结果）
        /// </summary>
        /// <param name="screenId">传递值就是本地导入的屏幕ID除掉此次导入的微信组和自己【继续】切换页面所有重新计算抽奖</param>
        public bool DeleteGroupPrize(string screenId = "")
        {
            // Non-local rows of every screen are always removed; local rows survive unless they
            // belong to the given screen.
            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            strSql.AppendFormat(" delete from {0} ", GroupPrizeTable);
            strSql.AppendFormat(" where {0}={1}{0} ", IsLocalGroupPrize, "@");

            parameters.Add(new SQLiteParameter(IsLocalGroupPrize, DbType.Boolean));
            parameters[0].Value = false;
            // With a screen id the filter widens with OR to ' where
            // IsLocalGroupPrize=@IsLocalGroupPrize or ScreenId=@ScreenId ', so that screen loses
            // both kinds of rows. E.g. screenId "7" clears all non-local rows plus every row of
            // screen 7.
            if (!string.IsNullOrEmpty(screenId))
            {
                strSql.AppendFormat(" or {0}={1}{0} ", GroupPrizeScreenId, "@");
                parameters.Add(new SQLiteParameter(GroupPrizeScreenId, DbType.String));
                // Index 1 exists only in this branch, after the flag parameter at index 0.
                parameters[1].Value = screenId;
            }

            return this._db.ExecuteNonQuery(strSql.ToString(), parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 删除用户表信息
        /// 只要点击中奖就删除此用户屏幕ID也不用传递过来
        /// </summary>
        public bool DeleteGroupPrizeByUserId(string screenId, string userId)
        {
            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            strSql.AppendFormat(" delete from {0} ", GroupPrizeTable);
            // Both conditions must match: the user's rows on other screens stay, while rows of
            // both flag values are removed for this screen.
            strSql.AppendFormat(" where {0}={1}{0} ", GroupPrizeUserId, "@");
            strSql.AppendFormat(" and {0}={1}{0} ", GroupPrizeScreenId, "@");

            parameters.Add(new SQLiteParameter(GroupPrizeUserId, DbType.String));
            parameters.Add(new SQLiteParameter(GroupPrizeScreenId, DbType.String));
            parameters[0].Value = userId;
            parameters[1].Value = screenId;

            return this._db.ExecuteNonQuery(strSql.ToString(), parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 删除用户表信息
        /// </summary>
        public bool DeleteGroupPrizeByScreenId(string screenId)
        {
            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            strSql.AppendFormat(" delete from {0} ", GroupPrizeTable);
            // Removes every row of the screen, local and non-local alike.
            strSql.AppendFormat(" where {0}={1}{0} ", GroupPrizeScreenId, "@");

            parameters.Add(new SQLiteParameter(GroupPrizeScreenId, DbType.String));
            parameters[0].Value = screenId;

            return this._db.ExecuteNonQuery(strSql.ToString(), parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 微信抽奖页面导入数据基本分以微信屏幕导入的导入数据(本地导入的数据不处理)
        /// 微信屏幕导入的分组里面的所有用户保留就行(去除中奖删除的用户)
        /// 1.本地导入的只保证用户表一个之后再导入看情况不然会乱套就必须去掉本身微信导入的
        /// 2.导入进来的用户保存数据库可以考虑作弊设置 ： 
        ///         1) 场景用户（翻翻看操作哪些用户不出现） + 本地导入 + 微信导入的分组人 = 当前人员名单
        ///         2) 屏拉取当前分组关联的所有用户就用提供的，去除中奖人员
        /// </summary>
        public List<string> QueryGroupPrizeUserIds(string screenId)
        {
            // Returns each user id of the screen once, whether it comes from a local row, a
            // non-local row or both.
            List<string> userIds = new List<string>();
            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            strSql.AppendFormat("select * from {0}", GroupPrizeTable);
            strSql.AppendFormat(" where {0}={1}{0} ", GroupPrizeScreenId, "@");

            parameters.Add(new SQLiteParameter(GroupPrizeScreenId, DbType.String));
            parameters[0].Value = screenId;

            using (SQLiteDataReader dr = this._db.ExecuteReader(strSql.ToString(), parameters.ToArray()))
            {
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        string userId = dr[GroupPrizeUserId].ToString();
                        // A user stored both as local and non-local for this screen yields two
                        // rows; this check keeps only the first.
                        if (!userIds.Contains(userId))
                        {
                            userIds.Add(userId);
                        }
                    }
                }
            }

            return userIds;
        }
        /// <summary>
        /// 根据屏幕组查找出来的人员
        /// </summary>
        public List<string> QueryGroupPrizeUserIds(List<string> screenIds)
        {
            // Variant for several screens at once, used by QueryAllGroupPrizeUserIds to read a
            // whole group's list.
            List<string> userIds = new List<string>();
            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            strSql.AppendFormat("select * from {0}", GroupPrizeTable);
            // With an empty list no where clause is added and the query reads the whole table,
            // returning users of every screen.
            if (screenIds.Count > 0)
            {
                List<string> parameterNames = new List<string>();
                // One parameter per screen, named with an index so the ids are bound rather than
                // pasted into the SQL; e.g. ["11","12"] gives ' where ScreenId in (
                // @ScreenId0,@ScreenId1 )'.
                for (int i = 0; i < screenIds.Count; i++)
                {
                    string parameterName = GroupPrizeScreenId + i;
                    parameterNames.Add("@" + parameterName);
                    SQLiteParameter parameter = new SQLiteParameter(parameterName, DbType.String);
                    parameter.Value = screenIds[i];
                    parameters.Add(parameter);
                }

                string screenIdStr = string.Join(",", parameterNames);
                strSql.AppendFormat(" where {0} in ( {1} )", GroupPrizeScreenId, screenIdStr);
            }

            using (SQLiteDataReader dr = this._db.ExecuteReader(strSql.ToString(), parameters.ToArray()))
            {
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        string userId = dr[GroupPrizeUserId].ToString();
                        // Deduplicates across screens too, so a user listed on two screens of the
                        // group is returned once.
                        if (!userIds.Contains(userId))
                        {
                            userIds.Add(userId);
                        }
                    }
                }
            }

            return userIds;
        }

        #endregion

        #region 每个大屏中奖页面的数据库表

        #region 大屏中奖的奖项表 SQL 操作 Prize_

        /// <summary>
        /// 插入大屏中奖的奖项表数据 Insert Prizes
        /// </summary>
        public bool InsertPrizes(TaskReward[] rewardObjs)
        {
            // Writes into the current screen's Prize_ table, whose name was fixed by the
            // constructor.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" insert into {0} ( ", this._prizeTable);
            strSql.AppendFormat("{0}, ", PrizeId);
            strSql.AppendFormat("{0}, ", PrizeTitle);
            strSql.AppendFormat("{0}, ", PrizeImgUrl);
            strSql.AppendFormat("{0}, ", PrizeTotal);
            strSql.AppendFormat("{0}, ", PerDrawCount);
            strSql.AppendFormat("{0} ", BeRewardCount);
            strSql.AppendFormat(" ) values ( ");
            strSql.AppendFormat("{0}{1},", "@", PrizeId);
            strSql.AppendFormat("{0}{1},", "@", PrizeTitle);
            strSql.AppendFormat("{0}{1},", "@", PrizeImgUrl);
            strSql.AppendFormat("{0}{1},", "@", PrizeTotal);
            strSql.AppendFormat("{0}{1},", "@", PerDrawCount);
            strSql.AppendFormat("{0}{1}) ", "@", BeRewardCount);

            List<SQLiteParameter[]> parametersList = new List<SQLiteParameter[]>();
            foreach (TaskReward item in rewardObjs)
            {
                List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                parameters.Add(new SQLiteParameter(PrizeId, DbType.Int32));
                parameters.Add(new SQLiteParameter(PrizeTitle, DbType.String));
                parameters.Add(new SQLiteParameter(PrizeImgUrl, DbType.String));
                parameters.Add(new SQLiteParameter(PrizeTotal, DbType.Int32));
                parameters.Add(new SQLiteParameter(PerDrawCount, DbType.Int32));
                parameters.Add(new SQLiteParameter(BeRewardCount, DbType.Int32));

                parameters[0].Value = item.Id;
                parameters[1].Value = item.Title;
                parameters[2].Value = item.ImgUrl;
                parameters[3].Value = item.Total;
                parameters[4].Value = item.PerDrawCount;
                parameters[5].Value = item.BeRewardCount;

                parametersList.Add(parameters.ToArray());
            }

            // A prize id already in the table collides with its primary key; DeletePrizes empties
            // the table before a reload.
            return this._db.ExecuteBatchNonQuery(strSql.ToString(), parametersList) > 0;
        }

        /// <summary>
        /// 删除大屏中奖的奖项表 Delete Prizes
        /// </summary>
        public bool DeletePrizes()
        {
            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();

            // Removes all prizes of this screen.
            strSql.AppendFormat(" delete from {0} ", this._prizeTable);
            return this._db.ExecuteNonQuery(strSql.ToString(), parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 根据奖项 Id 更新大屏中奖的奖项表 Update Prize BeRewardCount
        /// </summary>
        public bool UpdatePrizeBeRewardCount(int id, int count)
        {
            // Sets the count to an absolute value, with parameters @BeRewardCount and @Id bound by
            // name.
            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();

            strSql.AppendFormat(" update {0} set ", this._prizeTable);
            strSql.AppendFormat(" {0}={1}{0} ", BeRewardCount, "@");
            strSql.AppendFormat(" where {0}={1}{0} ", PrizeId, "@");

            parameters.Add(new SQLiteParameter(PrizeId, DbType.Int32));
            parameters.Add(new SQLiteParameter(BeRewardCount, DbType.Int32));
            parameters[0].Value = id;
            parameters[1].Value = count;

            return this._db.ExecuteNonQuery(strSql.ToString(), parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 根据奖项 Id 更新大屏中奖的奖项表 Update Prize BeRewardCount - 1
        /// </summary>
        public bool UpdatePrizeBeRewardCount(int id)
        {
            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();

            strSql.AppendFormat(" update {0} set ", this._prizeTable);
            // The decrement is done in SQL, so it works from the value stored at the moment of the
            // update rather than from one read earlier.
            strSql.AppendFormat(" {0}={0}-1 ", BeRewardCount);
            strSql.AppendFormat(" where {0}={1}{0} ", PrizeId, "@");

            parameters.Add(new SQLiteParameter(PrizeId, DbType.Int32));
            parameters[0].Value = id;

            return this._db.ExecuteNonQuery(strSql.ToString(), parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 恢复默认值 Reset Prize BeRewardCount 0
        /// </summary>
        public bool UpdatePrizeBeRewardCount()
        {
            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();

            strSql.AppendFormat(" update {0} set ", this._prizeTable);
            // No where clause: every prize of this screen goes back to zero awarded.
            strSql.AppendFormat(" {0}=0 ", BeRewardCount);

            return this._db.ExecuteNonQuery(strSql.ToString(), parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 查询大屏中奖的奖项表 Query Prizes
        /// </summary>
        public List<TaskReward> QueryPrizes()
        {
            #region 以Id为键值保存图片缓存表数据

            // Loaded once before the loop and shared by all rows.
            Dictionary<string, string> imgs = this.QueryPictures();
            #endregion
            List<TaskReward> prizelist = new List<TaskReward>();

            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("select * from {0}", this._prizeTable);

            using (SQLiteDataReader dr = this._db.ExecuteReader(strSql.ToString(), null))
            {
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        TaskReward current = new TaskReward();
                        current.Id = Convert.ToInt32(dr[PrizeId].ToString());
                        current.Title = dr[PrizeTitle].ToString();
                        string pictureId = dr[PrizeImgUrl].ToString();
                        // Same lookup as for page backgrounds: a cached picture id becomes its
                        // URL, anything else is returned as stored.
                        current.ImgUrl = (!string.IsNullOrEmpty(pictureId) && imgs.ContainsKey(pictureId)) ? imgs[pictureId] : pictureId;
                        current.Total = Convert.ToInt32(dr[PrizeTotal].ToString());
                        current.PerDrawCount = Convert.ToInt32(dr[PerDrawCount].ToString());
                        current.BeRewardCount = Convert.ToInt32(dr[BeRewardCount].ToString());

                        prizelist.Add(current);
                    }
                }
            }

            return prizelist;
        }

        /// <summary>
        /// 根据 Id 查询大屏中奖的奖项表数据 Query Prize By Id
        /// </summary>
        /// <returns></returns>
        public TaskReward QueryPrizeByPrizeId(int id)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" select * from {0}", this._prizeTable);
            // The integer id is formatted into the SQL text, e.g. ' where  Id=3'.
            strSql.AppendFormat(" where  {0}={1}", PrizeId, id);
            using (SQLiteDataReader dr = this._db.ExecuteReader(strSql.ToString(), null))
            {
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        TaskReward current = new TaskReward();
                        current.Id = Convert.ToInt32(dr[PrizeId].ToString());
                        current.Title = dr[PrizeTitle].ToString();
                        // Unlike QueryPrizes, ImgUrl is returned as stored, without picture-cache
                        // lookup.
                        current.ImgUrl = dr[PrizeImgUrl].ToString();
                        current.Total = Convert.ToInt32(dr[PrizeTotal].ToString());
                        current.PerDrawCount = Convert.ToInt32(dr[PerDrawCount].ToString());
                        current.BeRewardCount = Convert.ToInt32(dr[BeRewardCount].ToString());

                        return current;
                    }
                }
            }

            return null;
        }

        #endregion

        #region 大屏参与用户表 SQL 操作 User_

        /// <summary>
        /// 插入大屏参与用户表数据 Insert Users
        /// </summary>
        public bool InsertUsers(LocalScreenUser[] userObjs)
        {
            // Model and column names differ: UserRealName goes to UserName and FullName to
            // NickName; QueyUsers maps them back the same way.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" insert into {0} ( ", this._userTable);
            strSql.AppendFormat("{0}, ", UserId);
            strSql.AppendFormat("{0}, ", UserName);
            strSql.AppendFormat("{0}, ", UserNickName);
            strSql.AppendFormat("{0}, ", ShowName);
            strSql.AppendFormat("{0}, ", HeadImgUrl);
            strSql.AppendFormat("{0} ", PhoneNumber);
            strSql.AppendFormat(" ) values ( ");
            strSql.AppendFormat("{0}{1},", "@", UserId);
            strSql.AppendFormat("{0}{1},", "@", UserName);
            strSql.AppendFormat("{0}{1},", "@", UserNickName);
            strSql.AppendFormat("{0}{1},", "@", ShowName);
            strSql.AppendFormat("{0}{1},", "@", HeadImgUrl);
            strSql.AppendFormat("{0}{1}) ", "@", PhoneNumber);

            List<SQLiteParameter[]> parametersList = new List<SQLiteParameter[]>();
            foreach (LocalScreenUser item in userObjs)
            {
                List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                parameters.Add(new SQLiteParameter(UserId, DbType.String));
                parameters.Add(new SQLiteParameter(UserName, DbType.String));
                parameters.Add(new SQLiteParameter(UserNickName, DbType.String));
                parameters.Add(new SQLiteParameter(ShowName, DbType.String));
                parameters.Add(new SQLiteParameter(HeadImgUrl, DbType.String));
                parameters.Add(new SQLiteParameter(PhoneNumber, DbType.String));

                parameters[0].Value = item.UserId;
                parameters[1].Value = item.UserRealName;
                parameters[2].Value = item.FullName;
                parameters[3].Value = item.ShowName;
                parameters[4].Value = item.HeadImgUrl;
                parameters[5].Value = item.PhoneNumber;

                parametersList.Add(parameters.ToArray());
            }

            // A user id already present for this screen collides with the primary key; DeleteUsers
            // clears the table first.
            return this._db.ExecuteBatchNonQuery(strSql.ToString(), parametersList) > 0;
        }

        /// <summary>
        /// 删除大屏参与用户表数据 Delete Users
        /// </summary>
        public bool DeleteUsers()
        {
            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();

            strSql.AppendFormat(" delete from {0} ", this._userTable);
            // Removes all participants of this screen.
            return this._db.ExecuteNonQuery(strSql.ToString(), parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 查询大屏参与用户表数据 Queyr Users
        /// </summary>
        public List<LocalScreenUser> QueyUsers()
        {
            #region 以Id为键值保存图片缓存表数据

            // Loaded once and reused for each row's head image.
            Dictionary<string, string> imgs = this.QueryPictures();
            #endregion
            List<LocalScreenUser> userlist = new List<LocalScreenUser>();

            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("select * from {0}", this._userTable);

            using (SQLiteDataReader dr = this._db.ExecuteReader(strSql.ToString(), null))
            {
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        LocalScreenUser current = new LocalScreenUser();
                        current.UserId = dr[UserId].ToString();
                        current.UserRealName = dr[UserName].ToString();
                        current.FullName = dr[UserNickName].ToString();
                        current.ShowName = dr[ShowName].ToString();
                        string imgId = dr[HeadImgUrl].ToString();
                        // A cached image id becomes its URL; other values, including a URL already
                        // stored, are returned as they are.
                        current.HeadImgUrl = (!string.IsNullOrEmpty(imgId) && imgs.ContainsKey(imgId)) ? imgs[imgId] : imgId;
                        current.PhoneNumber = dr[PhoneNumber].ToString();

                        userlist.Add(current);
                    }
                }
            }

            return userlist;
        }

        /// <summary>
        /// 根据 Id 查询大屏参与用户表数据 Query User By Id
        /// </summary>
        /// <returns></returns>
        public LocalScreenUser QueryUserByUserId(int id)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" select * from {0}", this._userTable);
            // The integer is written into the SQL text and compared with the text UserId column.
            strSql.AppendFormat(" where  {0}={1}", UserId, id);
            using (SQLiteDataReader dr = this._db.ExecuteReader(strSql.ToString(), null))
            {
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        LocalScreenUser current = new LocalScreenUser();
                        current.UserId = dr[UserId].ToString();
                        current.UserRealName = dr[UserName].ToString();
                        current.FullName = dr[UserNickName].ToString();
                        current.ShowName = dr[ShowName].ToString();
                        // HeadImgUrl is returned as stored, not resolved through the picture
                        // cache.
                        current.HeadImgUrl = dr[HeadImgUrl].ToString();
                        current.PhoneNumber = dr[PhoneNumber].ToString();

                        return current;
                    }
                }
            }

            return null;
        }

        #endregion

        #region 大屏中奖用户表 SQL 操作 Reward_

        /// <summary>
        /// 插入大屏中奖用户表数据 Insert Users
        /// </summary>
        public bool InsertPrizeUsers(RewardInfo[] userObjs)
        {
            // Writes this screen's winners; several rows may share a UserId, each with its own
            // RewardGuid.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" insert into {0} ( ", this._rewardTable);
            strSql.AppendFormat("{0}, ", RewardGuid);
            strSql.AppendFormat("{0}, ", RewardGoodsId);
            strSql.AppendFormat("{0}, ", GoodsTitle);
            strSql.AppendFormat("{0}, ", RewardUserId);
            strSql.AppendFormat("{0}, ", RewardUserName);
            strSql.AppendFormat("{0}, ", RewardUserNickName);
            strSql.AppendFormat("{0}, ", RewardHeadImgUrl);
            strSql.AppendFormat("{0}, ", RewardPhoneNumber);
            strSql.AppendFormat("{0} ", RewardTime);
            strSql.AppendFormat(" ) values ( ");
            strSql.AppendFormat("{0}{1},", "@", RewardGuid);
            strSql.AppendFormat("{0}{1},", "@", RewardGoodsId);
            strSql.AppendFormat("{0}{1},", "@", GoodsTitle);
            strSql.AppendFormat("{0}{1},", "@", RewardUserId);
            strSql.AppendFormat("{0}{1},", "@", RewardUserName);
            strSql.AppendFormat("{0}{1},", "@", RewardUserNickName);
            strSql.AppendFormat("{0}{1},", "@", RewardHeadImgUrl);
            strSql.AppendFormat("{0}{1}, ", "@", RewardPhoneNumber);
            strSql.AppendFormat("{0}{1}) ", "@", RewardTime);

            // Taken once before the loop, so every item without its own time gets the same stamp.
            // It uses local machine time, not the UTC+8 value QueryScreenGroups computes.
            string currTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            List<SQLiteParameter[]> parametersList = new List<SQLiteParameter[]>();
            foreach (RewardInfo item in userObjs)
            {
                List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                parameters.Add(new SQLiteParameter(RewardGuid, DbType.String));
                parameters.Add(new SQLiteParameter(RewardGoodsId, DbType.String));
                parameters.Add(new SQLiteParameter(GoodsTitle, DbType.String));
                parameters.Add(new SQLiteParameter(RewardUserId, DbType.String));
                parameters.Add(new SQLiteParameter(RewardUserName, DbType.String));
                parameters.Add(new SQLiteParameter(RewardUserNickName, DbType.String));
                parameters.Add(new SQLiteParameter(RewardHeadImgUrl, DbType.String));
                parameters.Add(new SQLiteParameter(RewardPhoneNumber, DbType.String));
                parameters.Add(new SQLiteParameter(RewardTime, DbType.String));

                // An item carrying its own RewardTime keeps it; only null or empty times fall back
                // to the batch stamp.
                string rewardTime = currTime;
                if (!string.IsNullOrEmpty(item.RewardTime))
                {
                    rewardTime = item.RewardTime;
                }

                parameters[0].Value = item.RewardGuid;
                parameters[1].Value = item.GoodsId;
                parameters[2].Value = item.GoodsTitle;
                parameters[3].Value = item.UserId;
                parameters[4].Value = item.UserRealName;
                parameters[5].Value = item.FullName;
                parameters[6].Value = item.HeadImgUrl;
                parameters[7].Value = item.PhoneNumber;
                // The yyyy-MM-dd HH:mm:ss form sorts correctly as text, which the descending order
                // in QueryPrizeUsers depends on.
                parameters[8].Value = rewardTime;

                parametersList.Add(parameters.ToArray());
            }

            return this._db.ExecuteBatchNonQuery(strSql.ToString(), parametersList) > 0;
        }

        /// <summary>
        /// 删除大屏中奖用户表数据 Delete Users
        /// </summary>
        public bool DeletePrizeUsers()
        {
            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();

            // Removes all winners of this screen.
            strSql.AppendFormat(" delete from {0} ", this._rewardTable);
            return this._db.ExecuteNonQuery(strSql.ToString(), parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 删除本地数据 Delete User By Id
        /// </summary>
        /// <returns></returns>
        public bool DeletePrizeUserById(string userId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" delete from {0} ", this._rewardTable);
            // Deletes every reward row of that user on this screen, not a single reward; only
            // RewardGuid would single one out.
            strSql.AppendFormat(" where {0}={1}{0} ", UserId, "@");

            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            parameters.Add(new SQLiteParameter(UserId, DbType.String));
            parameters[0].Value = userId;

            return this._db.ExecuteNonQuery(strSql.ToString(), parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 查询大屏中奖用户表数据 Queyr PrizeUsers
        /// </summary>
        public List<RewardInfo> QueryPrizeUsers()
        {
            List<RewardInfo> rewardUsers = new List<RewardInfo>();

            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("select * from {0}", this._rewardTable);
            // Newest first by the text time, which matches time order only while all stored times
            // share the year-first format.
            strSql.AppendFormat(" order by {0} desc ", RewardTime);

            using (SQLiteDataReader dr = this._db.ExecuteReader(strSql.ToString(), null))
            {
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        RewardInfo current = new RewardInfo();
                        current.RewardGuid = dr[RewardGuid].ToString();
                        current.GoodsId = dr[RewardGoodsId].ToString();
                        current.GoodsTitle = dr[GoodsTitle].ToString();
                        current.UserId = dr[RewardUserId].ToString();
                        current.UserRealName = dr[RewardUserName].ToString();
                        current.FullName = dr[RewardUserNickName].ToString();
                        // HeadImgUrl is returned as stored, without picture-cache lookup.
                        current.HeadImgUrl = dr[RewardHeadImgUrl].ToString();
                        current.PhoneNumber = dr[RewardPhoneNumber].ToString();
                        current.RewardTime = dr[RewardTime].ToString();

                        rewardUsers.Add(current);
                    }
                }
            }

            return rewardUsers;
        }

        #endregion

        #region 作弊对象集合与获奖对象集合的关系表

        /// <summary>
        /// 插入关系表信息
        /// </summary>
        public bool InsertConspiracyUsers(Dictionary<string, List<string>> userObjs)
        {
            // Input maps a goods id to the users assigned to it; each pair becomes one row of this
            // screen's ConspiracyUser_ table.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" insert into {0} ( ", this._conspiracyUsersTable);
            strSql.AppendFormat("{0}, ", this.ConspiracyUserId);
            strSql.AppendFormat("{0} ", this.GoodsId);
            strSql.AppendFormat(" ) values ( ");
            strSql.AppendFormat("{0}{1},", "@", this.ConspiracyUserId);
            strSql.AppendFormat("{0}{1}) ", "@", this.GoodsId);

            List<SQLiteParameter[]> parametersList = new List<SQLiteParameter[]>();
            foreach (KeyValuePair<string, List<string>> item in userObjs)
            {
                string goodsIdStr = item.Key;
                List<string> userIds = item.Value;
                foreach (string userId in userIds)
                {
                    List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                    parameters.Add(new SQLiteParameter(this.ConspiracyUserId, DbType.String));
                    parameters.Add(new SQLiteParameter(this.GoodsId, DbType.String));
                    // The user goes to ConspiracyUserId and the dictionary key to GoodsId. E.g.
                    // {"3":[a,b]} yields rows (a,3) and (b,3).
                    parameters[0].Value = userId;
                    parameters[1].Value = goodsIdStr;

                    parametersList.Add(parameters.ToArray());
                }
            }

            // A pair already stored collides with the composite key.
            return this._db.ExecuteBatchNonQuery(strSql.ToString(), parametersList) > 0;
        }

        /// <summary>
        /// 删除关系表信息
        /// 暂时不用因为所有页面的用户 + 作弊用户 + 列表中奖不管怎么样结果都一样
        /// </summary>
        public bool DeleteConspiracyUsers()
        {
            StringBuilder strSql = new StringBuilder();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            // Removes every assignment of this screen.
            strSql.AppendFormat(" delete from {0} ", this._conspiracyUsersTable);

            return this._db.ExecuteNonQuery(strSql.ToString(), parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 此处功能主要是奖品的生产坏境： list表查询出来的数据
        /// </summary>
        public Dictionary<string, List<string>> QueryConspiracyUsers()
        {
            // Returns the assignments regrouped by goods id, minus any user who already appears
            // among this screen's winners.
            Dictionary<string, List<string>> usrIds = new Dictionary<string, List<string>>();
            // Winners are read first; a user who has won any prize on this screen is left out for
            // every goods id, not just the one won.
            List<RewardInfo> list = this.QueryPrizeUsers();
            List<string> userIds = list.Select(r => r.UserId).ToList();

            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("select * from {0}", this._conspiracyUsersTable);

            using (SQLiteDataReader dr = this._db.ExecuteReader(strSql.ToString(), null))
            {
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        string user = dr[ConspiracyUserId].ToString();
                        string goodsIdStr = dr[GoodsId].ToString();

                        // E.g. rows (a,3), (b,3), (c,4) with b already a winner give {"3":[a],
                        // "4":[c]}. A goods id whose users are all filtered out does not appear as
                        // a key.
                        if (!userIds.Contains(user))
                        {
                            if (usrIds.ContainsKey(goodsIdStr))
                            {
                                usrIds[goodsIdStr].Add(user);
                            }
                            else
                            {
                                usrIds.Add(goodsIdStr, new List<string>() { user });
                            }
                        }
                    }
                }
            }

            return usrIds;
        }
        /// <summary>
        /// 查询作弊 = 获奖 + 作弊用户 + 被作弊用户 + 其他与作弊对应
        /// </summary>
        public Dictionary<string, List<LocalScreenUser>> QueryConspiracyUsersDic(out List<string> userIds)
        {
            // The out list collects every assigned user id once, including those left out of the
            // returned map below.
            userIds = new List<string>();
            #region 以Id为键值保存图片缓存表数据

            Dictionary<string, string> imgs = this.QueryPictures();
            #endregion

            // Uses the screen id stored by the constructor, so this instance must have been built
            // with one.
            List<string> grouprewardUserIds = this.QueryAllGroupPrizeUserIds(this._screenId);
            Dictionary<string, List<LocalScreenUser>> usrs = new Dictionary<string, List<LocalScreenUser>>();
            StringBuilder strSql = new StringBuilder();
            // Each assignment row is joined to the participant row with the same user id; the
            // column names of the two tables do not overlap, so reading them by name is
            // unambiguous.
            strSql.AppendFormat(" select * from {0} c ", this._conspiracyUsersTable);
            strSql.AppendFormat(" left join {0} u ", this._userTable);
            strSql.AppendFormat(" on c.{0}=u.{1} ", this.ConspiracyUserId, UserId);
            using (SQLiteDataReader dr = this._db.ExecuteReader(strSql.ToString(), null))
            {
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        string user = dr[ConspiracyUserId].ToString();
                        string goodsIdStr = dr[GoodsId].ToString();

                        if (!userIds.Contains(user))
                        {
                            userIds.Add(user);
                        }

                        // Only users absent from the draw list of this screen, or of its whole
                        // group, are put in the map; users on that list count toward the out list
                        // only.
                        if (!grouprewardUserIds.Contains(user))
                        {
                            LocalScreenUser current = new LocalScreenUser();
                            // UserId and the other fields come from the joined participant row;
                            // without such a row the left join yields nulls, which ToString turns
                            // into empty strings.
                            current.UserId = dr[UserId].ToString();
                            current.UserRealName = dr[UserName].ToString();
                            current.FullName = dr[UserNickName].ToString();
                            current.ShowName = dr[ShowName].ToString();
                            string imgId = dr[HeadImgUrl].ToString();
                            // Head image id resolved through the picture cache as in QueyUsers.
                            current.HeadImgUrl = (!string.IsNullOrEmpty(imgId) && imgs.ContainsKey(imgId)) ? imgs[imgId] : imgId;
                            current.PhoneNumber = dr[PhoneNumber].ToString();

                            // Users are grouped per goods id, the list being created with the
                            // first user of each.
                            if (usrs.ContainsKey(goodsIdStr))
                            {
                                usrs[goodsIdStr].Add(current);
                            }
                            else
                            {
                                usrs.Add(goodsIdStr, new List<LocalScreenUser>() { current });
                            }
                        }
                    }
                }
            }

            return usrs;
        }

        /// <summary>
        /// 根据微信页面关联的分组修改分组中的屏幕 Id ，既是一个分组可以生成多个屏幕
        /// 产生作弊对应的是一个屏幕id
        /// </summary>
        public List<string> QueryAllGroupPrizeUserIds(string screenId)
        {
            // Chooses which draw list counts for a screen: the whole group's when the page belongs
            // to a group that lists it, otherwise the page's own.
            List<string> preRewardUserIds = new List<string>();
            // A screen that is not stored, has no numeric group id, or whose group is gone has no
            // group, and only its own draw list is used.
            ScreenModel sm = this.QueryScreenByScreenId(screenId);
            // sm.RelatedGroup is text; only a value that parses as an integer leads to a group
            // lookup.
            int groupId;
            ScreenGroup group = (sm != null && int.TryParse(sm.RelatedGroup, out groupId)) ? this.QueryGroupByGroupId(groupId) : null;
            // The group is used only if its own list names this screen; then the draw list is the
            // union over all its screens. E.g. group list ["11","12"] and screen "12" gives the
            // users of 11 and 12, each once.
            if (group != null && group.RewardRelationTaskIds.Contains(screenId) == true)
            {
                preRewardUserIds = this.QueryGroupPrizeUserIds(group.RewardRelationTaskIds);
            }
            else
            {
                // Otherwise only this screen's own rows count, local and non-local alike.
                preRewardUserIds = this.QueryGroupPrizeUserIds(screenId);
            }

            return preRewardUserIds;
        }
        #endregion

        #endregion
    }
}
