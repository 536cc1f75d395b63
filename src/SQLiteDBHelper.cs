/*
 * Keeps the client's data folder and its XML settings file, and wraps SQLite access to one
 * database file. The static members work on DataPath: CreateXmlConfig writes the service address,
 * GetServiceConfig reads it back, and FilterInvalidFileName makes such text usable in a file name.
 * An instance holds only a connection string, and each method opens its own connection.
 * ExecuteReader's connection lives until the caller disposes the returned reader.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data.SQLite;

namespace WeiXinScreen
{
    /// <summary>
    /// SQLite 数据库操作与客户端配置文件
    /// </summary>
    public class SQLiteDBHelper
    {
        #region 客户端配置文件

        /// <summary>
        /// 客户端数据存储目录，以反斜杠结尾
        /// </summary>
        public static string DataPath = Application.StartupPath + "\\";

        /// <summary>
        /// 配置文件中的服务地址节点
        /// </summary>
        private const string ServiceAddressNode = "ServiceAddress";

        /// <summary>
        /// 默认服务地址
        /// </summary>
        private const string DefaultServiceAddress = "http://localhost/";

        /// <summary>
        /// 客户端配置文件位置
        /// </summary>
        public static string ConfigPath
        {
            // With DataPath "D:\run\" this gives "D:\run\Config.xml"; without the trailing
            // separator the name would run into the folder name.
            get { return DataPath + "Config.xml"; }
        }

        /// <summary>
        /// 创建保存默认服务地址的配置文件
        /// </summary>
        public static void CreateXmlConfig()
        {
            // Creates the folder and any missing parents, and does nothing if they exist, so Save
            // has somewhere to write; an existing Config.xml is overwritten.
            Directory.CreateDirectory(DataPath);
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = doc.CreateElement("Config");
            XmlElement address = doc.CreateElement(ServiceAddressNode);
            address.InnerText = DefaultServiceAddress;
            root.AppendChild(address);
            doc.AppendChild(root);
            doc.Save(ConfigPath);
        }

        /// <summary>
        /// 读取配置文件中的服务地址
        /// </summary>
        public static string GetServiceConfig()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(ConfigPath);
            // Takes the first ServiceAddress child of the root. The file must exist and hold that
            // node, or Load or the InnerText access throws.
            return doc.DocumentElement[ServiceAddressNode].InnerText;
        }

        /// <summary>
        /// 去掉文件名中不能使用的字符
        /// </summary>
        public static string FilterInvalidFileName(string fileName)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                // Each invalid character is dropped, not replaced: on Windows "a:b/c" becomes
                // "abc". An empty name comes back empty.
                fileName = fileName.Replace(c.ToString(), "");
            }

            return fileName;
        }

        #endregion

        #region 数据库操作

        private string _connectionString;

        public SQLiteDBHelper(string dbPath)
        {
            this._connectionString = "Data Source=" + dbPath;
        }

        /// <summary>
        /// 创建空的数据库文件
        /// </summary>
        public static void CreateDB(string dbPath)
        {
            // Writes a new empty file, replacing any file already at dbPath.
            SQLiteConnection.CreateFile(dbPath);
        }

        private SQLiteCommand CreateCommand(SQLiteConnection connection, string sql, SQLiteParameter[] parameters)
        {
            SQLiteCommand command = new SQLiteCommand(sql, connection);
            // A null array means the statement takes no parameters.
            if (parameters != null)
            {
                command.Parameters.AddRange(parameters);
            }

            return command;
        }

        /// <summary>
        /// 执行一条语句，返回受影响的行数
        /// </summary>
        public int ExecuteNonQuery(string sql, SQLiteParameter[] parameters)
        {
            // The connection is disposed when the method returns, so no handle stays open between
            // calls.
            using (SQLiteConnection connection = new SQLiteConnection(this._connectionString))
            {
                connection.Open();
                using (SQLiteCommand command = this.CreateCommand(connection, sql, parameters))
                {
                    return command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 执行查询，关闭读取器时关闭连接
        /// </summary>
        public SQLiteDataReader ExecuteReader(string sql, SQLiteParameter[] parameters)
        {
            SQLiteConnection connection = new SQLiteConnection(this._connectionString);
            connection.Open();
            SQLiteCommand command = this.CreateCommand(connection, sql, parameters);
            // Nothing is disposed here, so the caller must dispose the reader, as IsExistTable
            // does; otherwise the connection stays open.
            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }

        /// <summary>
        /// 在一个事务中按每组参数执行同一语句，返回受影响的总行数
        /// </summary>
        public int ExecuteBatchNonQuery(string sql, List<SQLiteParameter[]> parametersList)
        {
            int count = 0;
            using (SQLiteConnection connection = new SQLiteConnection(this._connectionString))
            {
                connection.Open();
                // If any statement throws, Commit is never reached, and disposing the transaction
                // undoes the earlier statements.
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    foreach (SQLiteParameter[] parameters in parametersList)
                    {
                        using (SQLiteCommand command = this.CreateCommand(connection, sql, parameters))
                        {
                            // Binds each command to the open transaction so that its work belongs
                            // to the single commit.
                            command.Transaction = transaction;
                            count += command.ExecuteNonQuery();
                        }
                    }

                    transaction.Commit();
                }
            }

            // For example, three parameter sets that each insert one row give 3. An empty list
            // commits nothing and gives 0.
            return count;
        }

        /// <summary>
        /// 判断数据表是否存在
        /// </summary>
        public bool IsExistTable(string tableName)
        {
            SQLiteParameter[] parameters = { new SQLiteParameter("name", DbType.String) };
            parameters[0].Value = tableName;
            using (SQLiteDataReader reader = this.ExecuteReader("select name from sqlite_master where type='table' and name=@name", parameters))
            {
                // True if at least one matching row exists. The name is bound as a parameter
                // rather than written into the SQL.
                return reader.Read();
            }
        }

        #endregion
    }
}
