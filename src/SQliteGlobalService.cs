/*
 * Keeps a per-server SQLite database holding users, per-task checkpoint records and key/value
 * settings, and creates its tables the first time the database file is missing. The constructor
 * must run first: it makes sure the XML config file exists, reads the service address from it,
 * derives the database path from that address, opens the helper, and then builds the schema. Each
 * method then builds one SQL statement with a StringBuilder and binds its values through
 * SQLiteParameter objects. Writes report whether at least one row changed; lookups map the first
 * row read, or return null when no row matches.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using WeiXinScreen.Models;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data.SQLite;

namespace WeiXinScreen
{
    public class SQliteGlobalService
    {
        #region 私有域
        # region UserTable
        public const string UserTable = "UserTable";
        public const string UserId = "UserId";
        public const string UserName = "UserName";
        public const string Telephone = "Telephone";
        public const string Password = "Password";
        # endregion

        # region UserPersonalized
        public const string UserPersonalized = "UserPersonalized";
        /// <summary>
        /// TaskId is declared below as an integer primary key, so each task has at most one row in
        /// this table.
        /// </summary>
        public const string TaskId = "TaskId";
        public const string CheckPointId = "CheckPointId";
        public const string Time = "Time";
        # endregion

        # region Config
        public const string ServiceConfig = "ServiceConfig";
        public const string ConfigId = "ConfigId";
        public const string ConfigKey = "ConfigKey";
        public const string ConfigContent = "ConfigContent";
        /// <summary>
        /// This is the config key seeded with "0" when the database is first created.
        /// </summary>
        public static string ModelType = "ModelType";

        /// <summary>
        /// This field is static, so it is shared by every instance and overwritten each time the
        /// constructor runs. It holds the last service address that was read.
        /// </summary>
        public static string _serviceAddress;
        # endregion

        //SQLite处理
        private SQLiteDBHelper _db = null;
        //数据库存储位置
        private string _dbPath;
        //配置文件存储位置
        private string _configPath;
        
        #endregion

        #region 构造函数
        /// <summary>
        /// The order of these steps matters. The config file must exist before GetServiceConfig
        /// reads it, _dbPath must be set before the helper opens it, and InitGlobalDataBase runs
        /// last because it uses both _db and _dbPath.
        /// </summary>
        public SQliteGlobalService()
        {
            if (!File.Exists(SQLiteDBHelper.ConfigPath))
            {
                SQLiteDBHelper.CreateXmlConfig();
            }

            _serviceAddress = SQLiteDBHelper.GetServiceConfig();
            // The filtered address is put directly before "Global.sqlite". For a filtered address
            // X, the file is DataPath + "DataBase\XGlobal.sqlite", so each service address gets
            // its own database.
            _dbPath = SQLiteDBHelper.DataPath + "DataBase\\" + SQLiteDBHelper.FilterInvalidFileName(_serviceAddress) + "Global.sqlite";
            _db = new SQLiteDBHelper(_dbPath);
            InitGlobalDataBase();
        }
        #endregion


        #region 操作数据库

        /// <summary>
        /// 初始化数据库
        /// </summary>
        private void InitGlobalDataBase()
        {
            // The schema is only built when the file is absent. An existing file that lacks a
            // table is left as it is.
            if (!File.Exists(_dbPath))
            {
                string directory = SQLiteDBHelper.DataPath + "DataBase\\" + SQLiteDBHelper.FilterInvalidFileName(_serviceAddress);

                if (!System.IO.Directory.Exists(directory))
                {
                    // CreateDirectory also creates any missing parent folders, including the
                    // DataBase folder.
                    Directory.CreateDirectory(directory);
                }

                SQLiteDBHelper.CreateDB(_dbPath);
                // UserId is the primary key, so inserting a second user with the same id breaks
                // the constraint. Telephone is NOT NULL but not unique.
                string sql = "CREATE TABLE " + UserTable + "(" + UserId + " varchar(50) NOT NULL PRIMARY KEY,"
                    + UserName + " varchar(50) NOT NULL ,"
                    + Telephone + " varchar(50) NOT NULL ,"
                    + Password + "  varchar(100) )";
                _db.ExecuteNonQuery(sql, null);

                sql = "CREATE TABLE " + UserPersonalized + "(" + TaskId + " integer NOT NULL PRIMARY KEY,"
                    + CheckPointId + "  varchar(50),"
                    + Time + " datetime)";
                _db.ExecuteNonQuery(sql, null);

                // ConfigKey has no unique constraint. Inserting the same key twice stores two
                // rows, and QueryAllConfig later fails on them when it adds the duplicate key to
                // its Dictionary.
                sql = "CREATE TABLE " + ServiceConfig + "(" + ConfigId + " integer NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,"
                    + ConfigKey + " varchar(200),"
                    + ConfigContent + "  varchar(200))";
                _db.ExecuteNonQuery(sql, null);

                // UpdateConfig never inserts a row, so ModelType is seeded here so that later
                // updates of it have a row to change.
                InsertConfig(ModelType, "0");
            }
        }

        # region 用户信息

        /// <summary>
        /// Parameters are added in the same order as the indexed Value assignments below. The
        /// method returns true only when the insert affects a row; a duplicate UserId breaks the
        /// primary key.
        /// </summary>
        public bool InsertUser(UserDefine user)
        {
            StringBuilder strSqlBuilder = new StringBuilder();
            List<SQLiteParameter> parmList = new List<SQLiteParameter>();
            strSqlBuilder.AppendFormat(" insert into {0} ( ", UserTable);
            strSqlBuilder.AppendFormat("{0}, ", UserId);
            strSqlBuilder.AppendFormat("{0}, ", UserName);
            strSqlBuilder.AppendFormat("{0}, ", Telephone);
            strSqlBuilder.AppendFormat("{0} ", Password);
            strSqlBuilder.AppendFormat(" ) values ( ");
            strSqlBuilder.AppendFormat("{0}{1},", "@", UserId);
            strSqlBuilder.AppendFormat("{0}{1},", "@", UserName);
            strSqlBuilder.AppendFormat("{0}{1},", "@", Telephone);
            strSqlBuilder.AppendFormat("{0}{1} )", "@", Password);
            parmList.Add(new SQLiteParameter(UserId, DbType.String));
            parmList.Add(new SQLiteParameter(UserName, DbType.String));
            parmList.Add(new SQLiteParameter(Telephone, DbType.String));
            parmList.Add(new SQLiteParameter(Password, DbType.String));
            
            parmList[0].Value = user.Id;
            parmList[1].Value = user.NickName;
            parmList[2].Value = user.Phone;
            parmList[3].Value = user.Pwd;

            return _db.ExecuteNonQuery(strSqlBuilder.ToString(), parmList.ToArray()) > 0;
        }

        /// <summary>
        /// Telephone is not unique, so when several users share a number only the first row the
        /// reader returns is mapped. It returns null when no row matches or when no reader comes
        /// back.
        /// </summary>
        public UserDefine QueryUserByTelephone(string telephone)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(" select * from {0} ", UserTable);
            builder.AppendFormat(" where {0}={1}{0} ", Telephone, "@");
            List<SQLiteParameter> parmList = new List<SQLiteParameter>();
            parmList.Add(new SQLiteParameter(Telephone, DbType.String));
            parmList[0].Value = telephone;

            // A using block accepts a null reader, and the null check below skips reading in that
            // case.
            using (SQLiteDataReader rset = _db.ExecuteReader(builder.ToString(), parmList.ToArray()))
            {
                if (rset != null)
                {
                    while (rset.Read())
                    {
                        UserDefine user = new UserDefine();
                        user.Id = rset[UserId].ToString();
                        user.Phone = rset[Telephone].ToString();
                        user.NickName = rset[UserName].ToString();
                        user.Pwd = rset[Password].ToString();

                        return user;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The password is compared as stored, so the caller must pass the same form that
        /// InsertUser or UpdateUser saved in Pwd. The method returns true as soon as one matching
        /// row is read.
        /// </summary>
        public bool CheckUser(string userId, string password)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(" select * from {0} ", UserTable);
            builder.AppendFormat(" where {0}={1}{0} ", UserId, "@");
            builder.AppendFormat(" and {0}={1}{0}", Password, "@");
            List<SQLiteParameter> parmList = new List<SQLiteParameter>();
            parmList.Add(new SQLiteParameter(UserId, DbType.String));
            parmList.Add(new SQLiteParameter(Password, DbType.String));
            parmList[0].Value = userId;
            parmList[1].Value = password;

            using (SQLiteDataReader rset = _db.ExecuteReader(builder.ToString(), parmList.ToArray()))
            {
                if (rset != null)
                {
                    while (rset.Read())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Rows are matched by UserId, so this method cannot change the id itself. It returns false
        /// when no user has user.Id.
        /// </summary>
        public bool UpdateUser(UserDefine user)
        {
            StringBuilder strSqlBuilder = new StringBuilder();
            List<SQLiteParameter> parmList = new List<SQLiteParameter>();
            strSqlBuilder.AppendFormat(" update {0} set ", UserTable);
            strSqlBuilder.AppendFormat("{0}={1}{0}, ", UserName, "@");
            strSqlBuilder.AppendFormat("{0}={1}{0}, ", Telephone, "@");
            strSqlBuilder.AppendFormat("{0}={1}{0} ", Password, "@");
            strSqlBuilder.AppendFormat(" where {0}={1}{0}", UserId, "@");

            parmList.Add(new SQLiteParameter(UserName, DbType.String));
            parmList.Add(new SQLiteParameter(Telephone, DbType.String));
            parmList.Add(new SQLiteParameter(Password, DbType.String));
            parmList.Add(new SQLiteParameter(UserId, DbType.String));

            parmList[0].Value = user.NickName;
            parmList[1].Value = user.Phone;
            parmList[2].Value = user.Pwd;
            parmList[3].Value = user.Id;

            return _db.ExecuteNonQuery(strSqlBuilder.ToString(), parmList.ToArray()) > 0;
        }
        # endregion


        # region 个性化界面信息

        /// <summary>
        /// A record is stamped with the current local time, written as the text "yyyy-MM-dd
        /// HH:mm:ss". Because that text puts the year first and pads every field to a fixed width,
        /// its string order equals its time order. QueyUserPersonalizedByTime relies on this.
        /// </summary>
        public bool InsertUserPersonalized(int taskId, string checkPointId)
        {
            StringBuilder strSqlBuilder = new StringBuilder();
            List<SQLiteParameter> parmList = new List<SQLiteParameter>();
            strSqlBuilder.AppendFormat(" insert into {0} ( ", UserPersonalized);
            strSqlBuilder.AppendFormat("{0}, ", TaskId);
            strSqlBuilder.AppendFormat("{0}, ", CheckPointId);
            strSqlBuilder.AppendFormat("{0} ", Time);
            strSqlBuilder.AppendFormat(" ) values ( ");
            strSqlBuilder.AppendFormat("{0}{1},", "@", TaskId);
            strSqlBuilder.AppendFormat("{0}{1},", "@", CheckPointId);
            strSqlBuilder.AppendFormat("{0}{1} )", "@", Time);
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            parmList.Add(new SQLiteParameter(TaskId, DbType.Int32));
            parmList.Add(new SQLiteParameter(CheckPointId, DbType.String));
            parmList.Add(new SQLiteParameter(Time, DbType.DateTime));

            parmList[0].Value = taskId;
            parmList[1].Value = checkPointId;
            parmList[2].Value = time;

            // A second insert for an existing taskId breaks the integer primary key.
            return _db.ExecuteNonQuery(strSqlBuilder.ToString(), parmList.ToArray()) > 0;
        }

        /// <summary>
        /// Only TaskId and CheckPointId are copied into the result; the stored Time is not read. It
        /// returns null when the task has no row.
        /// </summary>
        public UserPersonalized QueyUserPersonalizedByTaskId(int taskId)
        {
            StringBuilder strSqlBuilder = new StringBuilder();
            strSqlBuilder.AppendFormat(" select * from {0} ", UserPersonalized);
            strSqlBuilder.AppendFormat("where {0}={1}{0}", TaskId, "@");
            List<SQLiteParameter> parmList = new List<SQLiteParameter>();
            parmList.Add(new SQLiteParameter(TaskId, DbType.Int32));
            parmList[0].Value = taskId;

            using (SQLiteDataReader rset = _db.ExecuteReader(strSqlBuilder.ToString(), parmList.ToArray()))
            {
                if (rset != null)
                {
                    while (rset.Read())
                    {
                        UserPersonalized task = new UserPersonalized();
                        task.TaskId = Convert.ToInt32(rset[TaskId].ToString());
                        task.CheckPointId = rset[CheckPointId].ToString();

                        return task;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The subquery takes max(Time) over the whole table, which gives the record inserted or
        /// touched most recently. Times are stored to the second, so two records touched within the
        /// same second tie, and the first row read is returned. An empty table returns null.
        /// </summary>
        public UserPersonalized QueyUserPersonalizedByTime()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(" select * from {0} a ", UserPersonalized);
            builder.AppendFormat(" where {0}=( select max({0}) from {1} b )", Time, UserPersonalized, TaskId);

            using (SQLiteDataReader rset = _db.ExecuteReader(builder.ToString(), null))
            {
                if (rset != null)
                {
                    while (rset.Read())
                    {
                        UserPersonalized task = new UserPersonalized();
                        task.TaskId = Convert.ToInt32(rset[TaskId].ToString());
                        task.CheckPointId = rset[CheckPointId].ToString();

                        return task;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This replaces the checkpoint and refreshes Time, which makes this task the one
        /// QueyUserPersonalizedByTime returns. It returns false when taskId has no row and does not
        /// insert one.
        /// </summary>
        public bool UpdateUserPersonalized(int taskId, string checkPointId)
        {
            StringBuilder strSqlBuilder = new StringBuilder();
            List<SQLiteParameter> parmList = new List<SQLiteParameter>();
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            strSqlBuilder.AppendFormat(" update {0} set ", UserPersonalized);
            strSqlBuilder.AppendFormat("{0}={1}{0},", CheckPointId, "@");
            strSqlBuilder.AppendFormat("{0}={1}{0} ", Time, "@");
            strSqlBuilder.AppendFormat(" where {0}={1}{0}", TaskId, "@");

            parmList.Add(new SQLiteParameter(TaskId, DbType.Int32));
            parmList.Add(new SQLiteParameter(CheckPointId, DbType.String));
            parmList.Add(new SQLiteParameter(Time, DbType.DateTime));

            parmList[0].Value = taskId;
            parmList[1].Value = checkPointId;
            parmList[2].Value = time;

            return _db.ExecuteNonQuery(strSqlBuilder.ToString(), parmList.ToArray()) > 0;
        }

        /// <summary>
        /// This only moves Time to now, marking the task as most recent while leaving its
        /// checkpoint unchanged.
        /// </summary>
        public bool UpdateUserPersonalizedTime(int taskId)
        {
            StringBuilder strSqlBuilder = new StringBuilder();
            List<SQLiteParameter> parmList = new List<SQLiteParameter>();
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            strSqlBuilder.AppendFormat(" update {0} set ", UserPersonalized);
            strSqlBuilder.AppendFormat("{0}={1}{0} ", Time, "@");
            strSqlBuilder.AppendFormat(" where {0}={1}{0}", TaskId, "@");

            parmList.Add(new SQLiteParameter(TaskId, DbType.Int32));
            parmList.Add(new SQLiteParameter(Time, DbType.DateTime));

            parmList[0].Value = taskId;
            parmList[1].Value = time;

            return _db.ExecuteNonQuery(strSqlBuilder.ToString(), parmList.ToArray()) > 0;
        }

        # endregion

        # region Config配置

        /// <summary>
        /// No check is made for an existing key. Use UpdateConfig for keys that are already stored,
        /// such as ModelType.
        /// </summary>
        public bool InsertConfig(string key, string value)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(" insert into {0} (", ServiceConfig);
            builder.AppendFormat(" {0}, ", ConfigKey);
            builder.AppendFormat(" {0} ) ", ConfigContent);
            builder.AppendFormat(" values (");
            builder.AppendFormat(" {0}{1}, ", "@", ConfigKey);
            builder.AppendFormat(" {0}{1} ) ", "@", ConfigContent);

            List<SQLiteParameter> parmList = new List<SQLiteParameter>();
            parmList.Add(new SQLiteParameter(ConfigKey, DbType.String));
            parmList.Add(new SQLiteParameter(ConfigContent, DbType.String));

            parmList[0].Value = key;
            parmList[1].Value = value;

            return _db.ExecuteNonQuery(builder.ToString(), parmList.ToArray()) > 0;
        }

        /// <summary>
        /// Every row whose ConfigKey equals key gets the new content. It returns false when the key
        /// is absent, and the caller must then use InsertConfig instead.
        /// </summary>
        public bool UpdateConfig(string key, string value)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(" update {0} set ", ServiceConfig);
            builder.AppendFormat(" {0}={1}{0} ", ConfigContent, "@");
            builder.AppendFormat(" where {0}={1}{0} ", ConfigKey, "@");

            List<SQLiteParameter> parmList = new List<SQLiteParameter>();
            parmList.Add(new SQLiteParameter(ConfigKey, DbType.String));
            parmList.Add(new SQLiteParameter(ConfigContent, DbType.String));

            parmList[0].Value = key;
            parmList[1].Value = value;

            return _db.ExecuteNonQuery(builder.ToString(), parmList.ToArray()) > 0;
        }

        /// <summary>
        /// It returns an empty dictionary when the table has no rows or no reader comes back.
        /// Values are read back as the text stored by InsertConfig or UpdateConfig.
        /// </summary>
        public Dictionary<string, string> QueryAllConfig()
        {
            Dictionary<string, string> dictConfig = new Dictionary<string, string>();
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(" select * from {0}", ServiceConfig);

            using (SQLiteDataReader rset = _db.ExecuteReader(builder.ToString(), null))
            {
                if (rset != null)
                {
                    while (rset.Read())
                    {
                        string key = rset[ConfigKey].ToString();
                        string value = rset[ConfigContent].ToString();
                        // Dictionary.Add throws ArgumentException if two rows share a ConfigKey,
                        // which can happen because InsertConfig does not check for duplicates.
                        dictConfig.Add(key, value);
                    }
                }
            }

            return dictConfig;
        }

        # endregion

        #endregion
    }
}
