/*
 * Keeps the client's local SQLite store: it creates and upgrades the schema, then reads and writes
 * saved logins, settings, folders, downloaded and queued apps, license keys, shopping cart items
 * and gifts. Nearly every member is static. Each opens its own pooled connection from
 * GetNewConnection, does one unit of work and closes it. Exceptions are logged through EventLogger
 * and turned into a bool, null or empty result rather than thrown. CheckDatabase has to run first,
 * because it makes the data folder and creates the nev_ tables and the two views the other members
 * read and write. The instance members uninstall an app and report the outcome through events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SQLite;

using System.Web;
using System.IO;
using System.Xml.XPath;

using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Management;

using Belrezo.Common;
using Belrezo.Common.Objects;
using Belrezo.Common.Search;
using Belrezo.Util.Extensions;
using Belrezo.Util.Helpers;
using Belrezo.Util.Logging;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Static data-access members share only the static connection settings below. The uninstall
    /// members are instance members because they raise this object's events and pass it as the
    /// sender.
    /// </summary>
    public class ContentManager
    {
        #region Private Static Members

        /// <summary>
        /// Folder that holds the database file, under the user's local application data. TrimEnd
        /// strips any trailing backslash so that CONTENT_CONNECTION can append \SysData.db with
        /// exactly one separator. CheckDatabase creates this folder before the first open.
        /// </summary>
        private static string DATA_PATH = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Belrezo\\Avenue\\Data").TrimEnd('\\');
        /// <summary>
        /// Connection string for every connection in this class. Pooling=True lets the many short
        /// open-and-close cycles below reuse underlying connections, up to 100 at once. Version=3
        /// selects the SQLite 3 file format.
        /// </summary>
        private static string CONTENT_CONNECTION = "Data Source=" + DATA_PATH + "\\SysData.db;Version=3;Pooling=True;Max Pool Size=100;";
        private const int CURRENT_DB_VERSION = 6;

        #endregion Private Static Members

        /// <summary>
        /// Returns a new connection that is not yet open. Callers open it and wrap it in using,
        /// which hands it back to the pool when disposed.
        /// </summary>
        public static SQLiteConnection GetNewConnection()
        {
            return new SQLiteConnection(CONTENT_CONNECTION);
        }

        /// <summary>
        /// These database operations handle abstraction for interacting with data objects and the Sql database
        /// </summary>
        #region Database Accessors

        /// <summary>
        /// Check to ensure the database is built correctly.  Return false on an exception.
        /// </summary>
        public static bool CheckDatabase()
        {
            try
            {
                // The folder must exist before Open. SQLite creates a missing database file on
                // first open, but it does not create missing parent folders.
                string dbPath = DATA_PATH;
                if (!Directory.Exists(dbPath))
                {
                    Directory.CreateDirectory(dbPath);
                }

                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteTransaction sqlTran = conn.BeginTransaction())
                    {
                        // The command is attached to the transaction and reused for every step by
                        // swapping CommandText. None of the steps binds parameters, so nothing has
                        // to be cleared between them.
                        SQLiteCommand sqlCmd = new SQLiteCommand(conn);
                        sqlCmd.Transaction = sqlTran;

                        sqlCmd.CommandText = @"PRAGMA user_version";
                        long currentDbVersion = (long)sqlCmd.ExecuteScalar();

                        // Tables use IF NOT EXISTS so the script can run at every start without
                        // touching stored data. The views are dropped and recreated so they always
                        // match this text. vw_nev_folder_tree gives one row per root folder
                        // (parentFolderId NULL, the folder paired with itself) and one row per
                        // direct parent-child pair. vw_nev_installed_and_downloading_apps adds
                        // dlState: 0 for a downloaded app with no queue entry for its product, 1
                        // for a downloaded app whose product is also queued, 2 for a queued
                        // product with no downloaded row and a NULL appId.
                        sqlCmd.CommandText = @"CREATE TABLE IF NOT EXISTS logins (
    lower_email NVARCHAR(256) NOT NULL,
    email NVARCHAR(256) NOT NULL,
    alias NVARCHAR(32) NOT NULL,
    password NVARCHAR(128) NOT NULL,
    date_modified DATETIME NOT NULL,
    preferred TINYINT NOT NULL,
    PRIMARY KEY (lower_email)
);

CREATE TABLE IF NOT EXISTS registry (
    key NVARCHAR(100) NOT NULL,
    value LONGTEXT NOT NULL,
    PRIMARY KEY (key)
);

CREATE TABLE IF NOT EXISTS nev_folders (
    folderId UNIQUEIDENTIFIER NOT NULL,
    parentFolderId UNIQUEIDENTIFIER,
    folderName NVARCHAR(50) NOT NULL,
    dateCreated DATETIME NOT NULL,
    dateLastModified DATETIME NOT NULL,
    categoryId UINT,
    PRIMARY KEY (folderId)
);

DROP VIEW IF EXISTS vw_nev_folder_tree;
CREATE VIEW vw_nev_folder_tree AS
    SELECT parent.parentFolderId as parentFolderId, parent.folderName as parentFolderName, parent.folderId as folderId, parent.folderName as folderName
	FROM nev_folders as parent
	WHERE parent.parentFolderId IS NULL
	UNION
	SELECT parent.folderId as parentFolderId, parent.folderName as parentFolderName, child.folderId as folderId, child.folderName as folderName
	FROM nev_folders as parent, nev_folders as child
	WHERE child.parentFolderId = parent.folderId;

CREATE TABLE IF NOT EXISTS nev_downloaded_apps (
    appId UNIQUEIDENTIFIER NOT NULL,
    productId UBIGINT NOT NULL,
    productVersionId UBIGINT NOT NULL,
    categoryId UINT NOT NULL,
    categoryName NVARCHAR(50) NOT NULL,
    name NVARCHAR(50) NOT NULL,
    versionName NVARCHAR(50) NOT NULL,
    description NVARCHAR(8000) NOT NULL,
    image IMAGE NOT NULL,
    publisherName NVARCHAR(50) NOT NULL,
    purchasePrice FLOAT NOT NULL,
    purchaseDate DATETIME NOT NULL,
    downloadPath NVARCHAR(1024) NOT NULL,
    fileSize UBIGINT NOT NULL,
    checkSum UINT NOT NULL,
    installPath NVARCHAR(1024),
    exeFileName NVARCHAR(256),
    exeArgs NVARCHAR(256),
    silentInstallOptions NVARCHAR(8000),
    devStage TINYINT NOT NULL,
    appState TINYINT NOT NULL,
    isUnmanaged TINYINT NOT NULL,
    licenseKey NVARCHAR(50),
    requiresLicense TINYINT NOT NULL,
    lastRunDate DATETIME NOT NULL,
    PRIMARY KEY (appId)
);

CREATE TABLE IF NOT EXISTS nev_download_queue (
    productId UBIGINT NOT NULL,
    productVersionId UBIGINT NOT NULL,
    categoryId UINT NOT NULL,
    categoryName NVARCHAR(50) NOT NULL,
    name NVARCHAR(50) NOT NULL,
    versionName NVARCHAR(50) NOT NULL,
    description NVARCHAR(8000) NOT NULL,
    image IMAGE NOT NULL,
    publisherName NVARCHAR(50) NOT NULL,
    purchasePrice FLOAT NOT NULL,
    purchaseDate DATETIME NOT NULL,
    downloadPath NVARCHAR(1024) NOT NULL,
    fileSize UBIGINT NOT NULL,
    checkSum UINT NOT NULL,
    installPath NVARCHAR(1024),
    exeFileName NVARCHAR(256),
    exeArgs NVARCHAR(256),
    silentInstallOptions NVARCHAR(8000),
    devStage TINYINT NOT NULL,
    appState TINYINT NOT NULL,
    isUnmanaged TINYINT NOT NULL,
    licenseKey NVARCHAR(50),
    requiresLicense TINYINT NOT NULL,
    lastRunDate DATETIME NOT NULL,
    PRIMARY KEY (productId, productVersionId)
);

CREATE TABLE IF NOT EXISTS nev_folder_apps (
    folderId UNIQUEIDENTIFIER NOT NULL,
    appId UNIQUEIDENTIFIER NOT NULL,
    PRIMARY KEY (folderId, appId)
);

CREATE TABLE IF NOT EXISTS nev_shopping_cart (
    productid UBIGINT NOT NULL,
    giftAmount DOUBLE,
    quantity INT NOT NULL DEFAULT 1,
    PRIMARY KEY (productid)
);

CREATE TABLE IF NOT EXISTS nev_shopping_cart_gifts (
    giftId UNIQUEIDENTIFIER NOT NULL,
    giftEmail NVARCHAR(1024) NOT NULL,
    upperGiftEmail NVARCHAR(1024) NOT NULL,
    giftMessage NVARCHAR(1024),
    PRIMARY KEY (giftId)
);

CREATE TABLE IF NOT EXISTS nev_shopping_cart_gift_items (
    giftId UNIQUEIDENTIFIER NOT NULL,
    productId UBIGINT NOT NULL,
    giftAmount DOUBLE,
    quantity INT NOT NULL DEFAULT 1,
    PRIMARY KEY (giftId, productId)
);

CREATE TABLE IF NOT EXISTS nev_settings (
    key TEXT NOT NULL,
    value TEXT NOT NULL,
    PRIMARY KEY (key)
);

DROP VIEW IF EXISTS vw_nev_installed_and_downloading_apps;
CREATE VIEW vw_nev_installed_and_downloading_apps AS
    SELECT * FROM (
	    SELECT dl.appId,dl.productId,dl.productVersionId,dl.categoryId,dl.categoryName,dl.name,dl.versionName,dl.description,dl.image,
            dl.publisherName,dl.purchasePrice,dl.purchaseDate,dl.downloadPath,dl.fileSize,dl.checkSum,dl.installPath,dl.exeFileName,dl.exeArgs,dl.silentInstallOptions,
            dl.devStage,dl.appState,dl.isUnmanaged,dl.licenseKey,dl.requiresLicense,dl.lastRunDate,0 AS dlState
	    FROM nev_downloaded_apps dl
	    LEFT OUTER JOIN nev_download_queue dlq ON dl.productId = dlq.productId
	    WHERE dlq.productId IS NULL
    UNION
	    SELECT dl.appId,dl.productId,dl.productVersionId,dl.categoryId,dl.categoryName,dl.name,dl.versionName,dl.description,dl.image,
            dl.publisherName,dl.purchasePrice,dl.purchaseDate,dl.downloadPath,dl.fileSize,dl.checkSum,dl.installPath,dl.exeFileName,dl.exeArgs,dl.silentInstallOptions,
            dl.devStage,dl.appState,dl.isUnmanaged,dl.licenseKey,dl.requiresLicense,dl.lastRunDate, 1 AS dlState
	    FROM nev_downloaded_apps dl
	    LEFT OUTER JOIN nev_download_queue dlq ON dl.productId = dlq.productId
	    WHERE dlq.productId IS NOT NULL
    UNION
	    SELECT NULL AS appId, dlq.productId,dlq.productVersionId,dlq.categoryId,dlq.categoryName,dlq.name,
            dlq.versionName,dlq.description,dlq.image,dlq.publisherName,dlq.purchasePrice,dlq.purchaseDate,dlq.downloadPath,dlq.fileSize,dlq.checkSum,dlq.installPath,
            dlq.exeFileName,dlq.exeArgs,dlq.silentInstallOptions,dlq.devStage,dlq.appState,dlq.isUnmanaged,dlq.licenseKey,dlq.requiresLicense,dlq.lastRunDate,2 AS dlState
	    FROM  nev_download_queue dlq
	    LEFT OUTER JOIN nev_downloaded_apps dl ON dlq.productId = dl.productId
	    WHERE dl.appId IS NULL
);

CREATE TABLE IF NOT EXISTS nev_license_keys (
    licenseKeyId UNIQUEIDENTIFIER NOT NULL,
    productKey NVARCHAR(100) NOT NULL,
    productId UBIGINT,
    appId UNIQUEIDENTIFIER,
    purchaseDate DATETIME,
    PRIMARY KEY (licenseKeyId)
);
";
                        // The whole multi-statement script runs as one command. It has to run
                        // before the upgrade steps, because they copy old rows into the nev_
                        // tables created here.
                        sqlCmd.ExecuteNonQuery();

                        // Table names are collected after the script ran, so the set holds both
                        // the new nev_ tables and any older tables still present. Names are
                        // lowercased because the older tables appear below under mixed-case names
                        // such as DownloadedApps, and the checks compare against lowercase
                        // strings.
                        DataTable tables = conn.GetSchema("Tables");
                        HashSet<string> tableNames = new HashSet<string>();
                        foreach (DataRow row in tables.Rows)
                        {
                            tableNames.Add((row["TABLE_NAME"] as string).ToLower());

                        }
                        // Below version 3 the older unprefixed tables may still exist. Each one
                        // found has its rows copied into the matching nev_ table in a
                        // StringBuilder script, and the old table is then dropped. A dropped table
                        // is no longer listed by GetSchema, so its copy cannot run twice.
                        if (currentDbVersion < 3)
                        {
                            StringBuilder sb = new StringBuilder();

                            // Before copying, rows whose appState is one of the listed values are
                            // deleted, so only the remaining apps move to nev_downloaded_apps. The
                            // copy writes '' for exeArgs and silentInstallOptions and 0 for
                            // isUnmanaged instead of reading those columns from the old table.
                            if (tableNames.Contains("downloadedapps"))
                            {
                                sb.AppendLine(@"DELETE FROM DownloadedApps WHERE appState IN (0,1,2,3,4,7);

INSERT INTO nev_downloaded_apps 
    (appId,productId,productVersionId,categoryId,categoryName,name,versionName,description,image,
     publisherName,purchasePrice,purchaseDate,downloadPath,fileSize,checkSum,installPath,exeFileName,exeArgs,silentInstallOptions,
     devStage,appState,isUnmanaged,licenseKey,requiresLicense,lastRunDate)
    SELECT appId,productId,productVersionId,categoryId,categoryName,name,versionName,description,image,
        publisherName,purchasePrice,purchaseDate,downloadPath,fileSize,checkSum,installPath,exeFileName,'','',
        devStage,appState,0,licenseKey,requiresLicense,lastRunDate
    FROM DownloadedApps;

DROP TABLE IF EXISTS DownloadedApps;");
                            }
                            // Old cart rows carry only a product id. Each becomes a
                            // nev_shopping_cart row with quantity 1 and a NULL giftAmount.
                            if (tableNames.Contains("shoppingcartitems"))
                            {
                                sb.AppendLine(@"INSERT INTO nev_shopping_cart (productId, quantity)
    SELECT productId, 1
    FROM ShoppingCartItems;

DROP TABLE IF EXISTS ShoppingCartItems;");
                            }
                            // Queued downloads copy the same way as downloaded apps, with '' for
                            // exeArgs and silentInstallOptions. Unlike that copy, isUnmanaged is
                            // read from the old table, and no rows are deleted first.
                            if (tableNames.Contains("downloadqueue"))
                            {
                                sb.AppendLine(@"INSERT INTO nev_download_queue 
    (productId,productVersionId,categoryId,categoryName,name,versionName,description,image,
     publisherName,purchasePrice,purchaseDate,downloadPath,fileSize,checkSum,installPath,exeFileName,exeArgs,silentInstallOptions,
     devStage,appState,isUnmanaged,licenseKey,requiresLicense,lastRunDate)
    SELECT productId,productVersionId,categoryId,categoryName,name,versionName,description,image,
        publisherName,purchasePrice,purchaseDate,downloadPath,fileSize,checkSum,installPath,exeFileName,'','',
        devStage,appState,isUnmanaged,licenseKey,requiresLicense,lastRunDate
    FROM DownloadQueue;

DROP TABLE IF EXISTS DownloadQueue;");
                            }
                            // Folder memberships copy across unchanged. The folder and app ids
                            // stay the same, so the links still match the copied folders and apps.
                            if (tableNames.Contains("folderapps"))
                            {
                                sb.AppendLine(@"INSERT INTO nev_folder_apps 
    (folderId,appId)
    SELECT folderId,appId
    FROM FolderApps;

DROP TABLE IF EXISTS FolderApps;");
                            }
                            // The old folder table names its date columns createdDate and
                            // lastModifiedDate. The copy maps them to dateCreated and
                            // dateLastModified.
                            if (tableNames.Contains("folders"))
                            {
                                sb.AppendLine(@"INSERT INTO nev_folders
    (folderId,parentFolderId,folderName,dateCreated,dateLastModified,categoryId)
    SELECT folderId,parentFolderId,folderName,createdDate,lastModifiedDate,categoryId
    FROM Folders;

DROP TABLE IF EXISTS Folders;");
                            }
                            // A fresh database has none of the older tables, and SQLite cannot
                            // run an empty command.
                            if (sb.Length > 0)
                            {
                                sqlCmd.CommandText = sb.ToString();
                                sqlCmd.ExecuteNonQuery();
                            }
                        }
                        // Below version 5 the license-key table is dropped and recreated empty
                        // with the current columns, so previously stored keys are discarded. On a
                        // fresh database this only replaces the empty table the main script just
                        // made.
                        if (currentDbVersion < 5)
                        {
                            StringBuilder sb5 = new StringBuilder();

                            sb5.AppendLine(@"DROP TABLE IF EXISTS nev_license_keys;

CREATE TABLE IF NOT EXISTS nev_license_keys (
    licenseKeyId UNIQUEIDENTIFIER NOT NULL,
    productKey NVARCHAR(100) NOT NULL,
    productId UBIGINT,
    appId UNIQUEIDENTIFIER,
    purchaseDate DATETIME,
    PRIMARY KEY (licenseKeyId)
);");
                            sqlCmd.CommandText = sb5.ToString();
                            sqlCmd.ExecuteNonQuery();
                        }
                        // Below version 6 the cart table is rebuilt the same way, so existing cart
                        // items are discarded. Gifts and gift items are left as they are.
                        if (currentDbVersion < 6)
                        {
                            StringBuilder sb6 = new StringBuilder();
                            sb6.AppendLine(@"DROP TABLE IF EXISTS nev_shopping_cart;

CREATE TABLE IF NOT EXISTS nev_shopping_cart (
    productid UBIGINT NOT NULL,
    giftAmount DOUBLE,
    quantity INT NOT NULL DEFAULT 1,
    PRIMARY KEY (productid)
);");
                            sqlCmd.CommandText = sb6.ToString();
                            sqlCmd.ExecuteNonQuery();
                        }

                        // The version is stamped only after every upgrade step succeeded, inside
                        // the same transaction. If an upgrade fails, the old number stays and all
                        // guarded steps run again at the next start.
                        sqlCmd.CommandText = string.Format(@"PRAGMA user_version = {0}", CURRENT_DB_VERSION);
                        sqlCmd.ExecuteNonQuery();

                        // This cleanup runs at every start, whatever the version: downloaded-app
                        // rows with appState 8 are removed. The statement does not touch their
                        // links in nev_folder_apps.
                        sqlCmd.CommandText = @"DELETE FROM nev_downloaded_apps WHERE appState IN (8);";
                        sqlCmd.ExecuteNonQuery();

                        // The schema, the upgrades, the version stamp and the cleanup all become
                        // visible together at this commit.
                        sqlTran.Commit();
                    }

                    conn.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure ends here, from the folder creation to the commit. The method then
                // returns false, and callers cannot tell which step failed.
                EventLogger.LogException(ex, "An error occurred while trying to initialize the Avenue Client database.");
            }
            return false;
        }

        /// <summary>
        /// Stores the remembered login. The logins table is cleared first, so it holds at most one
        /// row. When RememberMe is false, the call just forgets any saved login and returns true.
        /// </summary>
        public static bool Login_InsertUpdateData(ConnectionCache loginCred)
        {
            bool bSuccess = true;

            if (loginCred == null)
            {
                return false;
            }

            // An email is always required. A password is required only when the login is to be
            // remembered, because only then is the password written.
            if (String.IsNullOrEmpty(loginCred.Email) || (loginCred.RememberMe && String.IsNullOrEmpty(loginCred.Password)))
            {
                return false;
            }

            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                    {
                        // Every row is cleared, not just this email's. Login_Get reads with LIMIT
                        // 1, so this keeps it returning the login saved last.
                        sqlCmd.CommandText = @"DELETE FROM logins;";
                        sqlCmd.ExecuteNonQuery();

                        if (loginCred.RememberMe)
                        {
                            sqlCmd.CommandText = @"INSERT OR REPLACE INTO logins (lower_email, email, alias, password, date_modified, preferred) VALUES (@p1,@p2,@p3,@p4,@p5,@p6)";
                            sqlCmd.Parameters.AddWithValue("@p1", loginCred.Email.Trim().ToLowerInvariant());
                            sqlCmd.Parameters.AddWithValue("@p2", loginCred.Email.Trim());
                            sqlCmd.Parameters.AddWithValue("@p3", loginCred.Alias);
                            // The password is stored only as the string returned by
                            // SecurityUtils.DPAPI_EncryptToBase64String. Login_Get passes that
                            // string back through DPAPI_DecryptFromBase64String.
                            sqlCmd.Parameters.AddWithValue("@p4", SecurityUtils.DPAPI_EncryptToBase64String(loginCred.Password));
                            sqlCmd.Parameters.AddWithValue("@p5", DateTime.Now);
                            // preferred is written as 1 on every insert; nothing in this class
                            // writes any other value.
                            sqlCmd.Parameters.AddWithValue("@p6", 1);
                            sqlCmd.ExecuteNonQuery();
                        }
                    }

                    conn.Close();
                }
                bSuccess = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Removes the saved login for one email, matched the way it was stored: trimmed and
        /// lowercased with the invariant culture. A null or empty email returns false without
        /// opening the database.
        /// </summary>
        public static bool Login_RemoveData(string email)
        {
            bool bSuccess = true;
            if (String.IsNullOrEmpty(email))
            {
                return false;
            }
            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                    {
                        sqlCmd.CommandText = @"DELETE FROM logins WHERE lower_email = @p1;";
                        sqlCmd.Parameters.AddWithValue("@p1", email.Trim().ToLowerInvariant());
                        sqlCmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }
                bSuccess = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Clears every saved login. It returns true even when the table was already empty.
        /// </summary>
        public static bool Login_RemoveData()
        {
            bool bSuccess = true;
            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                    {
                        sqlCmd.CommandText = @"DELETE FROM logins;";
                        sqlCmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }
                bSuccess = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Returns false only when a saved login exists for this email, matched on the trimmed,
        /// lowercased key. Any failure is logged and reported as true, including a null email,
        /// whose Trim throws inside the try.
        /// </summary>
        public static bool Login_IsNew(string email)
        {
            DataTable loginTable = new DataTable();
            try
            {
                string selectStatement = "SELECT 1 FROM logins WHERE lower_email = @p1;";

                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteDataAdapter sqlAdapt = new SQLiteDataAdapter(selectStatement, conn))
                    {
                        sqlAdapt.SelectCommand.Parameters.AddWithValue("@p1", email.Trim().ToLowerInvariant());
                        sqlAdapt.Fill(loginTable);
                    }

                    conn.Close();

                }

                // loginTable was created above, so the result depends only on whether a row came
                // back.
                if (loginTable != null && loginTable.Rows.Count > 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to retrieve client folders.");
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the single remembered login. Login_InsertUpdateData stores a row only when
        /// RememberMe is set, so any row found is returned with RememberMe true. Returns null when
        /// no row exists or the read fails.
        /// </summary>
        public static ConnectionCache Login_Get()
        {
            ConnectionCache record = null;
            try
            {
                System.Data.DataTable loginTable = new System.Data.DataTable();
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    string selectStatement = @"SELECT email, alias, password FROM logins LIMIT 1;";

                    using (SQLiteDataAdapter sqlAdapt = new SQLiteDataAdapter(selectStatement, conn))
                    {
                        sqlAdapt.Fill(loginTable);
                    }

                    conn.Close();
                }

                if (loginTable == null || loginTable.Rows.Count <= 0)
                {
                    return null;
                }

                System.Data.DataRow row = loginTable.Rows[0];
                record = new ConnectionCache();
                record.Email = row["email"] as string;
                record.Alias = row["alias"] as string;
                // The stored string is decrypted, so the caller gets back the plain password that
                // was passed to Login_InsertUpdateData.
                record.Password = SecurityUtils.DPAPI_DecryptFromBase64String(row["password"] as string);
                record.RememberMe = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
            }

            return record;
        }

        /// <summary>
        /// Upserts a folder keyed on folderId. An existing id overwrites that row; an empty id
        /// first gets a new Guid. The new id is written into the caller's Folder, so the caller can
        /// keep using the same object afterwards.
        /// </summary>
        public static bool Folders_CreateOrUpdate(Folder folder)
        {
            bool bSuccess = true;

            if (folder == null)
            {
                return false;
            }

            // Guid.Empty is the id that Folders_AddAppToFavorites gives the My Favorites folder. A
            // Folder passed here with an empty id therefore becomes a new folder and never
            // overwrites that one.
            if (folder.FolderId == Guid.Empty)
            {
                folder.FolderId = Guid.NewGuid();
            }

            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                    {
                        sqlCmd.CommandText = @"INSERT OR REPLACE INTO nev_folders (folderId, parentFolderId, folderName, dateCreated, dateLastModified, categoryId) VALUES (@p1,@p2,@p3,@p4,@p5,@p6)";
                        sqlCmd.Parameters.AddWithValue("@p1", folder.FolderId);
                        sqlCmd.Parameters.AddWithValue("@p2", folder.ParentFolderId);
                        sqlCmd.Parameters.AddWithValue("@p3", folder.FolderName);
                        sqlCmd.Parameters.AddWithValue("@p4", folder.DateCreated);
                        sqlCmd.Parameters.AddWithValue("@p5", folder.DateLastModified);
                        sqlCmd.Parameters.AddWithValue("@p6", folder.CategoryId);
                        sqlCmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }

                bSuccess = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Lists folders by kind. null returns every row, unsorted. true returns only category
        /// folders (categoryId set); false returns only folders without a category. Both filtered
        /// forms are sorted by name, ignoring case, and skip the Guid.Empty favorites folder. A
        /// call with a bare null literal is ambiguous between this overload and the Guid? one, so
        /// callers must cast the null.
        /// </summary>
        public static bool Folders_Get(bool? bOnlyCategories, out List<Folder> outFolders)
        {
            outFolders = new List<Folder>();
            DataTable outFolderTable = new DataTable();
            try
            {
                string sqlText = "SELECT * FROM nev_folders";
                if (bOnlyCategories.HasValue)
                {
                    if (bOnlyCategories.Value)
                    {
                        sqlText += " WHERE categoryId IS NOT NULL AND folderId != @p1 ORDER BY folderName COLLATE NOCASE";
                    }
                    else
                    {
                        sqlText += " WHERE categoryId IS NULL AND folderId != @p1 ORDER BY folderName COLLATE NOCASE";
                    }
                }
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteDataAdapter sqlAdapt = new SQLiteDataAdapter(sqlText, conn))
                    {
                        // @p1 is bound to Guid.Empty so that the category filters above leave out
                        // the My Favorites folder, which Folders_AddAppToFavorites stores under
                        // that id.
                        sqlAdapt.SelectCommand.Parameters.AddWithValue("@p1", Guid.Empty);
                        sqlAdapt.Fill(outFolderTable);
                    }

                    conn.Close();
                }

                if (outFolderTable == null)
                {
                    return false;
                }

                // Each row goes to the Folder constructor. An empty table yields true with an
                // empty list.
                foreach (DataRow row in outFolderTable.Rows)
                {
                    outFolders.Add(new Folder(row));
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to retrieve client folders.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lists the direct children of one folder. A null or Guid.Empty parent lists the root
        /// folders instead, meaning those whose parentFolderId is NULL, and these include the My
        /// Favorites folder.
        /// </summary>
        public static bool Folders_Get(Guid? parentFolderId, out List<Folder> outFolders)
        {
            outFolders = new List<Folder>();
            DataTable outFolderTable = new DataTable();
            try
            {
                string sqlText = "SELECT * FROM nev_folders";
                if (parentFolderId.HasValue && parentFolderId.Value != Guid.Empty)
                {
                    sqlText += " WHERE parentFolderId = @p1";
                }
                else
                {
                    sqlText += " WHERE parentFolderId IS NULL";
                }

                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteDataAdapter sqlAdapt = new SQLiteDataAdapter(sqlText, conn))
                    {
                        // The parameter is added under the same test that put @p1 into the WHERE
                        // clause, so the command text and the parameters always agree.
                        if (parentFolderId.HasValue && parentFolderId.Value != Guid.Empty)
                        {
                            sqlAdapt.SelectCommand.Parameters.Add(new SQLiteParameter("@p1", parentFolderId.Value));
                        }
                        sqlAdapt.Fill(outFolderTable);
                    }

                    conn.Close();
                }

                if (outFolderTable == null)
                {
                    return false;
                }

                foreach (DataRow row in outFolderTable.Rows)
                {
                    outFolders.Add(new Folder(row));
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to retrieve client folders.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes a folder in one transaction, in three steps: its app links, then every folder
        /// the tree view lists under it, then the folder itself. The view pairs each folder only
        /// with its direct children, so the second step reaches one level below the folder.
        /// </summary>
        public static bool Folders_Delete(Guid folderId)
        {
            bool bSuccess = false;

            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteTransaction sqlTran = conn.BeginTransaction())
                    {
                        try
                        {
                            using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                            {
                                sqlCmd.Transaction = sqlTran;

                                sqlCmd.CommandText = @"DELETE FROM nev_folder_apps WHERE folderId = @p1";
                                // All three statements use @p1 for the folder id, so this single
                                // parameter serves each of them.
                                sqlCmd.Parameters.Add(new SQLiteParameter("@p1", folderId));
                                sqlCmd.ExecuteNonQuery();

                                // Example: deleting folder A with children B and C removes B and C
                                // here, because the view holds rows (A, B) and (A, C) whose
                                // parentFolderId is A. A root folder's own row in the view has a
                                // NULL parentFolderId, so it never matches this test.
                                sqlCmd.CommandText = @"DELETE FROM nev_folders WHERE folderId IN (SELECT folderId FROM vw_nev_folder_tree WHERE parentFolderId = @p1)";
                                sqlCmd.ExecuteNonQuery();

                                sqlCmd.CommandText = @"DELETE FROM nev_folders WHERE folderId = @p1";
                                sqlCmd.ExecuteNonQuery();

                                bSuccess = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            EventLogger.LogException(ex, "An error occurred while trying to delete a folder");
                            // After a rollback, bSuccess is still false. The Commit below is
                            // skipped and the method returns false.
                            sqlTran.Rollback();
                        } if (bSuccess)
                        {
                            sqlTran.Commit();
                        }
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to retrieve client folders.");
                return false;
            }

            return bSuccess;
        }
        /// <summary>
        /// Links an app to a folder. INSERT OR REPLACE on the (folderId, appId) key turns a
        /// repeated link into a replacement instead of a constraint error. The replaced row
        /// normally gets a new, higher rowid, so the AddedToFolder sort in Installs_Get treats the
        /// app as newly added.
        /// </summary>
        public static bool Folders_AddAppToFolder(Guid folderId, Guid appId)
        {
            bool bSuccess = true;

            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();
                    using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                    {
                        sqlCmd.CommandText = @"INSERT OR REPLACE INTO nev_folder_apps (folderId, appId) VALUES (@p1,@p2)";
                        sqlCmd.Parameters.AddWithValue("@p1", folderId);
                        sqlCmd.Parameters.AddWithValue("@p2", appId);
                        sqlCmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }
                bSuccess = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to add an application to a folder.");
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Adds an app to My Favorites, the folder stored with folderId Guid.Empty, and creates
        /// that folder on first use. The folder row is replaced on every call, so its dateCreated
        /// and dateLastModified are reset to the current time whenever an app is added.
        /// </summary>
        public static bool Folders_AddAppToFavorites(Guid appId)
        {
            bool bSuccess = true;

            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                    {
                        sqlCmd.CommandText = @"INSERT OR REPLACE INTO nev_folders (folderId, parentFolderId, folderName, dateCreated, dateLastModified, categoryId) VALUES (@p1, NULL, @p2, @p3, @p4, NULL);";
                        sqlCmd.Parameters.AddWithValue("@p1", Guid.Empty);
                        sqlCmd.Parameters.AddWithValue("@p2", "My Favorites");
                        sqlCmd.Parameters.AddWithValue("@p3", DateTime.Now);
                        sqlCmd.Parameters.AddWithValue("@p4", DateTime.Now);
                        sqlCmd.ExecuteNonQuery();

                        sqlCmd.CommandText = @"INSERT OR REPLACE INTO nev_folder_apps (folderId, appId) VALUES (@p1,@p2)";
                        // The parameters are cleared because AddWithValue adds a further parameter
                        // with the same name rather than replacing the existing @p1.
                        sqlCmd.Parameters.Clear();
                        sqlCmd.Parameters.AddWithValue("@p1", Guid.Empty);
                        sqlCmd.Parameters.AddWithValue("@p2", appId);
                        sqlCmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }
                bSuccess = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to add an application to the 'My Favorites' folder.");
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Removes one app from one folder. A missing link deletes nothing and still returns true.
        /// The folder row stays, even when it becomes empty.
        /// </summary>
        public static bool Folders_RemoveAppFromFolder(Guid folderId, Guid appId)
        {
            bool bSuccess = true;

            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();
                    using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                    {
                        sqlCmd.CommandText = @"DELETE FROM nev_folder_apps WHERE folderId = @p1 AND appId = @p2";
                        sqlCmd.Parameters.AddWithValue("@p1", folderId);
                        sqlCmd.Parameters.AddWithValue("@p2", appId);
                        sqlCmd.ExecuteNonQuery();

                    }

                    conn.Close();
                }
                bSuccess = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to add an application to a folder.");
                bSuccess = false;
            }

            return bSuccess;
        }
        #endregion

        #region Installs

        /// <summary>
        /// Saves off download status of a product.
        /// </summary>
        public static bool Installs_InsertOrUpdate(ClientDownload d)
        {
            // Upserts an installed-app row without touching folders or the queue. It first looks
            // up the row this download already owns, so the INSERT OR REPLACE overwrites that row
            // instead of adding a second one under a fresh appId.
            bool bSuccess = true;

            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteTransaction sqlTran = conn.BeginTransaction())
                    {
                        try
                        {
                            using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                            {
                                sqlCmd.Transaction = sqlTran;

                                // Managed apps are matched by productId. Unmanaged apps are
                                // matched by exeFileName and installPath together. When several
                                // rows match, the first one read wins. When none matches, d.AppId
                                // keeps whatever the caller set.
                                if (!d.IsUnmanaged)
                                {
                                    sqlCmd.CommandText = @"SELECT appId FROM nev_downloaded_apps WHERE productId = @p1";
                                    sqlCmd.Parameters.Clear();
                                    sqlCmd.Parameters.AddWithValue("@p1", d.ProductId);
                                    using (SQLiteDataReader sqlDr = sqlCmd.ExecuteReader())
                                    {
                                        if (sqlDr.Read())
                                        {
                                            // The found id is written into the caller's object, so
                                            // on success d.AppId names the row that was stored.
                                            d.AppId = sqlDr.GetGuid(0);
                                        }
                                        sqlDr.Close();
                                    }
                                }
                                else
                                {
                                    sqlCmd.CommandText = @"SELECT appId FROM nev_downloaded_apps WHERE exeFileName = @p1 AND installPath = @p2";
                                    sqlCmd.Parameters.Clear();
                                    sqlCmd.Parameters.AddWithValue("@p1", d.ExeFileName);
                                    sqlCmd.Parameters.AddWithValue("@p2", d.InstallPath);
                                    using (SQLiteDataReader sqlDr = sqlCmd.ExecuteReader())
                                    {
                                        if (sqlDr.Read())
                                        {
                                            d.AppId = sqlDr.GetGuid(0);
                                        }
                                        sqlDr.Close();
                                    }
                                }

                                // For me there should only ever be a single version per product
                                sqlCmd.CommandText = @"INSERT OR REPLACE INTO nev_downloaded_apps (appId, productId, productVersionId, categoryId, categoryName, name, versionName, description, image, publisherName, purchasePrice, purchaseDate, downloadPath, fileSize, checkSum, installPath, exeFileName, exeArgs, silentInstallOptions, devStage, appState, licenseKey, lastRunDate, requiresLicense, isUnmanaged) VALUES (@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,@p15,@p16,@p17,@p18,@p19,@p20,@p21,@p22,@p23,@p24,@p25)";
                                sqlCmd.Parameters.Clear();
                                // A download that matched no row and carries no id of its own gets
                                // a new Guid here.
                                if (d.AppId == Guid.Empty)
                                {
                                    d.AppId = Guid.NewGuid();
                                }
                                sqlCmd.Parameters.AddWithValue("@p1", d.AppId);
                                sqlCmd.Parameters.AddWithValue("@p2", d.ProductId);
                                sqlCmd.Parameters.AddWithValue("@p3", d.ProductVersionId);
                                sqlCmd.Parameters.AddWithValue("@p4", d.CategoryId);
                                sqlCmd.Parameters.AddWithValue("@p5", d.CategoryName);
                                sqlCmd.Parameters.AddWithValue("@p6", d.Name);
                                sqlCmd.Parameters.AddWithValue("@p7", d.VersionName);
                                sqlCmd.Parameters.AddWithValue("@p8", d.Description);
                                sqlCmd.Parameters.AddWithValue("@p9", d.Image);
                                sqlCmd.Parameters.AddWithValue("@p10", d.PublisherName);
                                sqlCmd.Parameters.AddWithValue("@p11", d.PurchasePrice);
                                sqlCmd.Parameters.AddWithValue("@p12", d.PurchaseDate);
                                sqlCmd.Parameters.AddWithValue("@p13", d.DownloadPath);
                                sqlCmd.Parameters.AddWithValue("@p14", d.FileSize);
                                sqlCmd.Parameters.AddWithValue("@p15", d.CheckSum);
                                sqlCmd.Parameters.AddWithValue("@p16", d.InstallPath);
                                sqlCmd.Parameters.AddWithValue("@p17", d.ExeFileName);
                                sqlCmd.Parameters.AddWithValue("@p18", d.ExeArgs);
                                sqlCmd.Parameters.AddWithValue("@p19", d.SilentInstallOptions);
                                sqlCmd.Parameters.AddWithValue("@p20", d.DevStage);
                                sqlCmd.Parameters.AddWithValue("@p21", d.AppState);
                                sqlCmd.Parameters.AddWithValue("@p22", d.LicenseKey);
                                sqlCmd.Parameters.AddWithValue("@p23", d.LastRunDate);
                                sqlCmd.Parameters.AddWithValue("@p24", d.RequiresLicense);
                                sqlCmd.Parameters.AddWithValue("@p25", d.IsUnmanaged);
                                sqlCmd.ExecuteNonQuery();
                            }

                            // Commit is reached only when every command succeeded. Otherwise the
                            // catch rolls back, so a failed upsert leaves no change behind.
                            sqlTran.Commit();
                        }
                        catch (Exception ex)
                        {
                            EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                            if (sqlTran != null)
                            {
                                sqlTran.Rollback();
                            }
                            bSuccess = false;
                        }
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Turns a download into an installed app in one transaction. It removes the queue row,
        /// finds or creates the folder for the app's category, upserts the app row while reusing
        /// any existing appId, and links the app into that folder. A failure at any step rolls back
        /// all of them and returns false.
        /// </summary>
        public static bool Installs_Create(ClientDownload d)
        {
            bool bSuccess = true;
            Guid? categoryFolder = null;

            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteTransaction sqlTran = conn.BeginTransaction())
                    {
                        try
                        {
                            using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                            {
                                sqlCmd.Transaction = sqlTran;

                                // Delete by product and version - There should never be two orders for the same product
                                sqlCmd.CommandText = @"DELETE FROM nev_download_queue WHERE productId = @p1 AND productVersionId = @p2";
                                sqlCmd.Parameters.AddWithValue("@p1", d.ProductId);
                                sqlCmd.Parameters.AddWithValue("@p2", d.ProductVersionId);
                                sqlCmd.ExecuteNonQuery();

                                //Get the "category" folder for this download.  Create the folder if necessary
                                sqlCmd.Parameters.Clear();
                                // The join means only category folders that already hold at least
                                // one app link are found. A category folder with no links is not
                                // matched here. If several folders match, the first one read is
                                // used.
                                sqlCmd.CommandText = @"SELECT f.folderId FROM nev_folders f JOIN nev_folder_apps fa ON f.folderId = fa.folderId WHERE f.categoryId = @p1";
                                sqlCmd.Parameters.AddWithValue("@p1", d.CategoryId);

                                using (SQLiteDataReader sqlRead = sqlCmd.ExecuteReader())
                                {
                                    if (sqlRead.Read())
                                    {
                                        categoryFolder = sqlRead.GetGuid(0);
                                    }
                                    sqlRead.Close();
                                }

                                sqlCmd.Parameters.Clear();
                                // When no populated folder exists for this category, a new folder
                                // named after the category is inserted. Its Guid is kept in
                                // categoryFolder for the link made at the end.
                                if (!categoryFolder.HasValue)
                                {
                                    Folder folder = new Folder();
                                    categoryFolder = folder.FolderId = Guid.NewGuid();
                                    folder.FolderName = d.CategoryName;
                                    folder.DateCreated = DateTime.Now;
                                    folder.DateLastModified = folder.DateCreated;
                                    folder.CategoryId = d.CategoryId;

                                    sqlCmd.CommandText = @"INSERT OR REPLACE INTO nev_folders (folderId, parentFolderId, folderName, dateCreated, dateLastModified, categoryId) VALUES (@p1,@p2,@p3,@p4,@p5,@p6)";
                                    sqlCmd.Parameters.AddWithValue("@p1", folder.FolderId);
                                    // A null value binds parentFolderId as NULL, which makes the
                                    // new category folder a root folder.
                                    sqlCmd.Parameters.AddWithValue("@p2", null);
                                    sqlCmd.Parameters.AddWithValue("@p3", folder.FolderName);
                                    sqlCmd.Parameters.AddWithValue("@p4", folder.DateCreated);
                                    sqlCmd.Parameters.AddWithValue("@p5", folder.DateLastModified);
                                    sqlCmd.Parameters.AddWithValue("@p6", folder.CategoryId);
                                    sqlCmd.ExecuteNonQuery();
                                }

                                // Same appId lookup as in Installs_InsertOrUpdate. Installing a
                                // product again therefore replaces its existing row and keeps the
                                // folder links that point at that appId.
                                if (!d.IsUnmanaged)
                                {
                                    sqlCmd.CommandText = @"SELECT appId FROM nev_downloaded_apps WHERE productId = " + d.ProductId.ToString();
                                    sqlCmd.Parameters.Clear();
                                    sqlCmd.Parameters.AddWithValue("@p1", d.ProductId);
                                    using (SQLiteDataReader sqlRead = sqlCmd.ExecuteReader())
                                    {
                                        if (sqlRead.Read())
                                        {
                                            d.AppId = sqlRead.GetGuid(0);
                                        }
                                        sqlRead.Close();
                                    }
                                }
                                else
                                {
                                    sqlCmd.CommandText = @"SELECT appId FROM nev_downloaded_apps WHERE exeFileName = @p1 AND installPath = @p2";
                                    sqlCmd.Parameters.Clear();
                                    sqlCmd.Parameters.AddWithValue("@p1", d.ExeFileName);
                                    sqlCmd.Parameters.AddWithValue("@p2", d.InstallPath);
                                    using (SQLiteDataReader sqlRead = sqlCmd.ExecuteReader())
                                    {
                                        if (sqlRead.Read())
                                        {
                                            d.AppId = sqlRead.GetGuid(0);
                                        }
                                        sqlRead.Close();
                                    }
                                }

                                // For me there should only ever be a single version per product
                                sqlCmd.CommandText = @"INSERT OR REPLACE INTO nev_downloaded_apps (appId, productId, productVersionId, categoryId, categoryName, name, versionName, description, image, publisherName, purchasePrice, purchaseDate, downloadPath, fileSize, checkSum, installPath, exeFileName, exeArgs, silentInstallOptions, devStage, appState, licenseKey, lastRunDate, requiresLicense, isUnmanaged) VALUES (@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,@p15,@p16,@p17,@p18,@p19,@p20,@p21,@p22,@p23,@p24,@p25)";
                                sqlCmd.Parameters.Clear();
                                if (d.AppId == Guid.Empty)
                                {
                                    d.AppId = Guid.NewGuid();
                                }
                                sqlCmd.Parameters.AddWithValue("@p1", d.AppId);
                                sqlCmd.Parameters.AddWithValue("@p2", d.ProductId);
                                sqlCmd.Parameters.AddWithValue("@p3", d.ProductVersionId);
                                sqlCmd.Parameters.AddWithValue("@p4", d.CategoryId);
                                sqlCmd.Parameters.AddWithValue("@p5", d.CategoryName);
                                sqlCmd.Parameters.AddWithValue("@p6", d.Name);
                                sqlCmd.Parameters.AddWithValue("@p7", d.VersionName);
                                sqlCmd.Parameters.AddWithValue("@p8", d.Description);
                                sqlCmd.Parameters.AddWithValue("@p9", d.Image);
                                sqlCmd.Parameters.AddWithValue("@p10", d.PublisherName);
                                sqlCmd.Parameters.AddWithValue("@p11", d.PurchasePrice);
                                sqlCmd.Parameters.AddWithValue("@p12", d.PurchaseDate);
                                sqlCmd.Parameters.AddWithValue("@p13", d.DownloadPath);
                                sqlCmd.Parameters.AddWithValue("@p14", d.FileSize);
                                sqlCmd.Parameters.AddWithValue("@p15", d.CheckSum);
                                sqlCmd.Parameters.AddWithValue("@p16", d.InstallPath);
                                sqlCmd.Parameters.AddWithValue("@p17", d.ExeFileName);
                                sqlCmd.Parameters.AddWithValue("@p18", d.ExeArgs);
                                sqlCmd.Parameters.AddWithValue("@p19", d.SilentInstallOptions);
                                sqlCmd.Parameters.AddWithValue("@p20", d.DevStage);
                                sqlCmd.Parameters.AddWithValue("@p21", d.AppState);
                                sqlCmd.Parameters.AddWithValue("@p22", d.LicenseKey);
                                sqlCmd.Parameters.AddWithValue("@p23", d.LastRunDate);
                                sqlCmd.Parameters.AddWithValue("@p24", d.RequiresLicense);
                                sqlCmd.Parameters.AddWithValue("@p25", d.IsUnmanaged);
                                sqlCmd.ExecuteNonQuery();

                                // The link uses the appId chosen above, whether it was reused or
                                // newly made, so the app appears in its category folder.
                                sqlCmd.CommandText = @"INSERT OR REPLACE INTO nev_folder_apps (folderId, appId) VALUES (@p1,@p2)";
                                sqlCmd.Parameters.Clear();
                                sqlCmd.Parameters.AddWithValue("@p1", categoryFolder.Value);
                                sqlCmd.Parameters.AddWithValue("@p2", d.AppId);
                                sqlCmd.ExecuteNonQuery();
                            }

                            sqlTran.Commit();
                        }
                        catch (Exception ex)
                        {
                            EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                            if (sqlTran != null)
                            {
                                sqlTran.Rollback();
                            }
                            bSuccess = false;
                        }
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                bSuccess = false;
            }

            return bSuccess;
        }

        #endregion Installs

        #region Downloads

        /// <summary>
        /// Saves off download status of a product.
        /// </summary>
        public static bool DownloadQueue_Update(ClientDownload d)
        {
            // Rewrites every stored field of the queue entry keyed by productId and
            // productVersionId. When no such entry exists, the UPDATE changes nothing and the
            // method still returns true, so this call cannot add an item;
            // DownloadQueue_InsertOrUpdate does that.
            bool bSuccess = true;

            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteTransaction sqlTran = conn.BeginTransaction())
                    {
                        try
                        {
                            using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                            {
                                sqlCmd.Transaction = sqlTran;
                                // The key columns appear only in the WHERE clause, so this call
                                // cannot move an entry to another product or version.
                                sqlCmd.CommandText = @"UPDATE nev_download_queue SET categoryId = @p3, categoryName = @p4, name = @p5, versionName = @p6, description = @p7, image = @p8, publisherName = @p9, purchasePrice = @p10, purchaseDate = @p11, downloadPath = @p12, fileSize = @p13, checkSum = @p14, installPath = @p15, exeFileName = @p16, exeArgs = @p17, silentInstallOptions = @p18, devStage = @p19, appState = @p20, licenseKey = @p21, lastRunDate = @p22, requiresLicense = @p23, isUnmanaged = @p24 WHERE productId = @p1 AND productVersionId = @p2;";
                                sqlCmd.Parameters.AddWithValue("@p1", d.ProductId);
                                sqlCmd.Parameters.AddWithValue("@p2", d.ProductVersionId);
                                sqlCmd.Parameters.AddWithValue("@p3", d.CategoryId);
                                sqlCmd.Parameters.AddWithValue("@p4", d.CategoryName);
                                sqlCmd.Parameters.AddWithValue("@p5", d.Name);
                                sqlCmd.Parameters.AddWithValue("@p6", d.VersionName);
                                sqlCmd.Parameters.AddWithValue("@p7", d.Description);
                                sqlCmd.Parameters.AddWithValue("@p8", d.Image);
                                sqlCmd.Parameters.AddWithValue("@p9", d.PublisherName);
                                sqlCmd.Parameters.AddWithValue("@p10", d.PurchasePrice);
                                sqlCmd.Parameters.AddWithValue("@p11", d.PurchaseDate);
                                sqlCmd.Parameters.AddWithValue("@p12", d.DownloadPath);
                                sqlCmd.Parameters.AddWithValue("@p13", d.FileSize);
                                sqlCmd.Parameters.AddWithValue("@p14", d.CheckSum);
                                sqlCmd.Parameters.AddWithValue("@p15", d.InstallPath);
                                sqlCmd.Parameters.AddWithValue("@p16", d.ExeFileName);
                                sqlCmd.Parameters.AddWithValue("@p17", d.ExeArgs);
                                sqlCmd.Parameters.AddWithValue("@p18", d.SilentInstallOptions);
                                sqlCmd.Parameters.AddWithValue("@p19", d.DevStage);
                                sqlCmd.Parameters.AddWithValue("@p20", d.AppState);
                                sqlCmd.Parameters.AddWithValue("@p21", d.LicenseKey);
                                sqlCmd.Parameters.AddWithValue("@p22", d.LastRunDate);
                                sqlCmd.Parameters.AddWithValue("@p23", d.RequiresLicense);
                                sqlCmd.Parameters.AddWithValue("@p24", d.IsUnmanaged);
                                sqlCmd.ExecuteNonQuery();
                            }

                            sqlTran.Commit();
                        }
                        catch (Exception ex)
                        {
                            EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                            if (sqlTran != null)
                            {
                                sqlTran.Rollback();
                            }
                            bSuccess = false;
                        }
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Saves off download status of a product.
        /// </summary>
        public static bool DownloadQueue_InsertOrUpdate(ClientDownload d)
        {
            // Adds or replaces the queue entry for one product version. The key is (productId,
            // productVersionId). A second version of the same product therefore becomes a second
            // queue row, while the same version overwrites every column of the earlier row.
            bool bSuccess = true;

            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteTransaction sqlTran = conn.BeginTransaction())
                    {
                        try
                        {
                            using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                            {
                                sqlCmd.Transaction = sqlTran;

                                // For me there should only ever be a single version per product
                                sqlCmd.CommandText = @"INSERT OR REPLACE INTO nev_download_queue (productId, productVersionId, categoryId, categoryName, name, versionName, description, image, publisherName, purchasePrice, purchaseDate, downloadPath, fileSize, checkSum, installPath, exeFileName, exeArgs, silentInstallOptions, devStage, appState, licenseKey, lastRunDate, requiresLicense, isUnmanaged) VALUES (@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,@p15,@p16,@p17,@p18,@p19,@p20,@p21,@p22,@p23,@p24)";
                                sqlCmd.Parameters.AddWithValue("@p1", d.ProductId);
                                sqlCmd.Parameters.AddWithValue("@p2", d.ProductVersionId);
                                sqlCmd.Parameters.AddWithValue("@p3", d.CategoryId);
                                sqlCmd.Parameters.AddWithValue("@p4", d.CategoryName);
                                sqlCmd.Parameters.AddWithValue("@p5", d.Name);
                                sqlCmd.Parameters.AddWithValue("@p6", d.VersionName);
                                sqlCmd.Parameters.AddWithValue("@p7", d.Description);
                                sqlCmd.Parameters.AddWithValue("@p8", d.Image);
                                sqlCmd.Parameters.AddWithValue("@p9", d.PublisherName);
                                sqlCmd.Parameters.AddWithValue("@p10", d.PurchasePrice);
                                sqlCmd.Parameters.AddWithValue("@p11", d.PurchaseDate);
                                sqlCmd.Parameters.AddWithValue("@p12", d.DownloadPath);
                                sqlCmd.Parameters.AddWithValue("@p13", d.FileSize);
                                sqlCmd.Parameters.AddWithValue("@p14", d.CheckSum);
                                sqlCmd.Parameters.AddWithValue("@p15", d.InstallPath);
                                sqlCmd.Parameters.AddWithValue("@p16", d.ExeFileName);
                                sqlCmd.Parameters.AddWithValue("@p17", d.ExeArgs);
                                sqlCmd.Parameters.AddWithValue("@p18", d.SilentInstallOptions);
                                sqlCmd.Parameters.AddWithValue("@p19", d.DevStage);
                                sqlCmd.Parameters.AddWithValue("@p20", d.AppState);
                                sqlCmd.Parameters.AddWithValue("@p21", d.LicenseKey);
                                sqlCmd.Parameters.AddWithValue("@p22", d.LastRunDate);
                                sqlCmd.Parameters.AddWithValue("@p23", d.RequiresLicense);
                                sqlCmd.Parameters.AddWithValue("@p24", d.IsUnmanaged);
                                sqlCmd.ExecuteNonQuery();
                            }

                            sqlTran.Commit();
                        }
                        catch (Exception ex)
                        {
                            EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                            if (sqlTran != null)
                            {
                                sqlTran.Rollback();
                            }
                            bSuccess = false;
                        }
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                bSuccess = false;
            }

            return bSuccess;
        }
        #endregion Downloads

        #region License Keys

        /// <summary>
        /// Stores one license key keyed by licenseKeyId, with purchaseDate taken from the key's
        /// DateAssigned. appId is not among the written columns, so a replaced row comes back with
        /// appId NULL. A null key returns false without opening the database.
        /// </summary>
        public static bool EndUserLicenseKey_InsertOrUpdate(LicenseKey lk)
        {
            bool bSuccess = true;
            if (lk == null)
            {
                return false;
            }

            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                    {
                        sqlCmd.CommandText = @"INSERT OR REPLACE INTO nev_license_keys (licenseKeyId, productId, productKey, purchaseDate) VALUES (@p1,@p2,@p3, @p4)";
                        sqlCmd.Parameters.AddWithValue("@p1", lk.LicenseKeyId);
                        sqlCmd.Parameters.AddWithValue("@p2", lk.ProductId);
                        sqlCmd.Parameters.AddWithValue("@p3", lk.ProductKey);
                        sqlCmd.Parameters.AddWithValue("@p4", lk.DateAssigned);
                        sqlCmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }

                bSuccess = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Stores many keys with a single multi-row INSERT OR REPLACE. A null or empty list returns
        /// false before any connection is opened.
        /// </summary>
        public static bool EndUserLicenseKey_InsertOrUpdate(List<LicenseKey> lks)
        {
            bool bSuccess = true;
            if (lks == null || lks.Count <= 0)
            {
                return false;
            }

            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                    {
                        StringBuilder sb = new StringBuilder("INSERT OR REPLACE INTO nev_license_keys (licenseKeyId, productId, productKey, purchaseDate) VALUES ");
                        // j numbers the parameters across all rows, four per key. For two keys the
                        // text becomes VALUES (@p1,@p2,@p3,@p4),(@p5,@p6,@p7,@p8); with a comma
                        // between groups and a semicolon after the last group.
                        for (int i = 0, j = 1; i < lks.Count; i++)
                        {
                            LicenseKey lk = lks[i];

                            string c1 = "@p" + (j++).ToString();
                            string c2 = "@p" + (j++).ToString();
                            string c3 = "@p" + (j++).ToString();
                            string c4 = "@p" + (j++).ToString();

                            sb.AppendFormat("({0},{1},{2},{3})", c1, c2, c3, c4);
                            sqlCmd.Parameters.AddWithValue(c1, lk.LicenseKeyId);
                            sqlCmd.Parameters.AddWithValue(c2, lk.ProductId);
                            sqlCmd.Parameters.AddWithValue(c3, lk.ProductKey);
                            sqlCmd.Parameters.AddWithValue(c4, lk.DateAssigned);

                            if (i < lks.Count - 1)
                            {
                                sb.Append(",");
                            }
                            else
                            {
                                sb.Append(";");
                            }
                        }
                        sqlCmd.CommandText = sb.ToString();
                        // The whole list is written by one statement, so a failure leaves none of
                        // the keys from this call written.
                        sqlCmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }

                bSuccess = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                bSuccess = false;
            }

            return bSuccess;
        }
        #endregion License Keys

        #region Shopping Cart

        /// <summary>
        /// Adds a product to the ordinary cart, or overwrites its gift amount and quantity.
        /// productid is the table key, so a product appears at most once. A null GiftAmount is
        /// stored as NULL.
        /// </summary>
        public static bool ShoppingCart_InsertOrUpdate(ProductPurchaseRequest p)
        {
            bool bSuccess = true;

            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteTransaction sqlTran = conn.BeginTransaction())
                    {
                        try
                        {
                            using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                            {
                                sqlCmd.Transaction = sqlTran;
                                sqlCmd.CommandText = @"INSERT OR REPLACE INTO nev_shopping_cart(productId,giftAmount,quantity) VALUES (@p1,@p2,@p3)";
                                sqlCmd.Parameters.AddWithValue("@p1", p.ProductId);
                                sqlCmd.Parameters.AddWithValue("@p2", p.GiftAmount);
                                sqlCmd.Parameters.AddWithValue("@p3", p.Quantity);
                                sqlCmd.ExecuteNonQuery();

                            }

                            sqlTran.Commit();
                        }
                        catch (Exception ex)
                        {
                            EventLogger.LogException(ex, "An error occurred while trying to add to shopping cart.");
                            if (sqlTran != null)
                            {
                                sqlTran.Rollback();
                            }
                            bSuccess = false;
                        }
                    }

                    conn.Close();
                }
                bSuccess = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to add to shopping cart.");
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Saves a gift and its items in one transaction. Gifts are matched by recipient email
        /// compared in upper case, so giving again to the same address in any letter case reuses
        /// the existing giftId and merges the new items into that gift. The message and the stored
        /// spelling of the email are overwritten.
        /// </summary>
        public static bool ShoppingCart_InsertOrUpdate(Gift g)
        {
            bool bSuccess = true;

            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteTransaction sqlTran = conn.BeginTransaction())
                    {
                        try
                        {
                            using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                            {
                                sqlCmd.Transaction = sqlTran;

                                sqlCmd.CommandText = @"SELECT giftId FROM nev_shopping_cart_gifts WHERE upperGiftEmail = @p1";
                                // ToUpper uses the current culture. The same conversion is stored
                                // in upperGiftEmail below, so the lookup and the stored value are
                                // made the same way.
                                sqlCmd.Parameters.AddWithValue("@p1", g.GiftEmail.ToUpper());
                                Guid? giftId = null;
                                using (SQLiteDataReader sqlRead = sqlCmd.ExecuteReader())
                                {
                                    if (sqlRead.Read())
                                    {
                                        giftId = sqlRead.GetGuid(0);
                                    }
                                    sqlRead.Close();
                                }
                                if (giftId.HasValue)
                                {
                                    // The chosen id is written into the caller's Gift, so the
                                    // object matches the stored row after the call.
                                    g.GiftId = giftId.Value;
                                }
                                else
                                {
                                    g.GiftId = Guid.NewGuid();
                                }

                                sqlCmd.CommandText = @"INSERT OR REPLACE INTO nev_shopping_cart_gifts(giftId,giftEmail,upperGiftEmail,giftMessage) VALUES (@p1,@p2,@p3,@p4)";
                                sqlCmd.Parameters.Clear();
                                sqlCmd.Parameters.AddWithValue("@p1", g.GiftId);
                                sqlCmd.Parameters.AddWithValue("@p2", g.GiftEmail);
                                sqlCmd.Parameters.AddWithValue("@p3", g.GiftEmail.ToUpper());
                                sqlCmd.Parameters.AddWithValue("@p4", g.GiftMessage);
                                sqlCmd.ExecuteNonQuery();

                                // Items are keyed by (giftId, productId). Adding a product already
                                // in this gift replaces its gift amount and quantity rather than
                                // adding to them. Items already stored but absent from g.GiftItems
                                // stay in the gift.
                                foreach (ProductPurchaseRequest gi in g.GiftItems)
                                {
                                    sqlCmd.CommandText = @"INSERT OR REPLACE INTO nev_shopping_cart_gift_items(giftId,productId,giftAmount,quantity) VALUES (@p1,@p2,@p3,@p4)";
                                    sqlCmd.Parameters.Clear();
                                    sqlCmd.Parameters.AddWithValue("@p1", g.GiftId);
                                    sqlCmd.Parameters.AddWithValue("@p2", gi.ProductId);
                                    sqlCmd.Parameters.AddWithValue("@p3", gi.GiftAmount);
                                    sqlCmd.Parameters.AddWithValue("@p4", gi.Quantity);
                                    sqlCmd.ExecuteNonQuery();
                                }
                            }

                            sqlTran.Commit();
                        }
                        catch (Exception ex)
                        {
                            EventLogger.LogException(ex, "An error occurred while trying to add to shopping cart.");
                            if (sqlTran != null)
                            {
                                sqlTran.Rollback();
                            }
                            bSuccess = false;
                        }
                    }

                    conn.Close();
                }
                bSuccess = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to add to shopping cart.");
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Does what the Gift overload of ShoppingCart_InsertOrUpdate does. Then, in the same
        /// transaction, it deletes the gifted products from the ordinary cart, so each item moves
        /// from the cart into the gift rather than sitting in both.
        /// </summary>
        public static bool ShoppingCart_MoveItemsToGift(Gift g)
        {
            bool bSuccess = true;

            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteTransaction sqlTran = conn.BeginTransaction())
                    {
                        try
                        {
                            using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                            {
                                sqlCmd.Transaction = sqlTran;

                                sqlCmd.CommandText = @"SELECT giftId FROM nev_shopping_cart_gifts WHERE upperGiftEmail = @p1";
                                sqlCmd.Parameters.AddWithValue("@p1", g.GiftEmail.ToUpper());
                                Guid? giftId = null;
                                using (SQLiteDataReader sqlRead = sqlCmd.ExecuteReader())
                                {
                                    if (sqlRead.Read())
                                    {
                                        giftId = sqlRead.GetGuid(0);
                                    }
                                    sqlRead.Close();
                                }
                                if (giftId.HasValue)
                                {
                                    g.GiftId = giftId.Value;
                                }
                                else
                                {
                                    g.GiftId = Guid.NewGuid();
                                }

                                sqlCmd.CommandText = @"INSERT OR REPLACE INTO nev_shopping_cart_gifts(giftId,giftEmail,upperGiftEmail,giftMessage) VALUES (@p1,@p2,@p3,@p4)";
                                sqlCmd.Parameters.Clear();
                                sqlCmd.Parameters.AddWithValue("@p1", g.GiftId);
                                sqlCmd.Parameters.AddWithValue("@p2", g.GiftEmail);
                                sqlCmd.Parameters.AddWithValue("@p3", g.GiftEmail.ToUpper());
                                sqlCmd.Parameters.AddWithValue("@p4", g.GiftMessage);
                                sqlCmd.ExecuteNonQuery();

                                foreach (ProductPurchaseRequest gi in g.GiftItems)
                                {
                                    sqlCmd.CommandText = @"INSERT OR REPLACE INTO nev_shopping_cart_gift_items(giftId,productId,giftAmount,quantity) VALUES (@p1,@p2,@p3,@p4)";
                                    sqlCmd.Parameters.Clear();
                                    sqlCmd.Parameters.AddWithValue("@p1", g.GiftId);
                                    sqlCmd.Parameters.AddWithValue("@p2", gi.ProductId);
                                    sqlCmd.Parameters.AddWithValue("@p3", gi.GiftAmount);
                                    sqlCmd.Parameters.AddWithValue("@p4", gi.Quantity);
                                    sqlCmd.ExecuteNonQuery();
                                }

                                // Builds a comma-separated list of the gifted product ids, written
                                // directly into the SQL. For example, items with ids 5 and 9 give
                                // DELETE FROM nev_shopping_cart WHERE productId IN (5,9);
                                StringBuilder productIds = new StringBuilder();
                                for (int i = 0; i < g.GiftItems.Count; i++)
                                {
                                    if (i != 0)
                                    {
                                        productIds.Append(",");
                                    }
                                    productIds.Append(g.GiftItems[i].ProductId);
                                }
                                sqlCmd.Parameters.Clear();
                                sqlCmd.CommandText = @"DELETE FROM nev_shopping_cart WHERE productId IN (" + productIds.ToString() + ");";
                                sqlCmd.ExecuteNonQuery();
                            }

                            sqlTran.Commit();
                        }
                        catch (Exception ex)
                        {
                            EventLogger.LogException(ex, "An error occurred while trying to add to shopping cart.");
                            if (sqlTran != null)
                            {
                                sqlTran.Rollback();
                            }
                            bSuccess = false;
                        }
                    }

                    conn.Close();
                }
                bSuccess = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to add to shopping cart.");
                bSuccess = false;
            }

            return bSuccess;
        }


        #endregion

        #region GUI Gets

        /// <summary>
        /// Reads the categories, then puts an ALL entry with id 0 at the front when no row has id
        /// 0. A read failure returns false before that entry is added; any rows read before the
        /// failure remain in the list.
        /// </summary>
        public static bool Categories_Get(out List<Category> outCategories)
        {
            outCategories = new List<Category>();
            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();
                    using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                    {
                        sqlCmd.CommandText = @"SELECT categoryId, categoryName FROM Categories;";
                        using (SQLiteDataReader sqlRead = sqlCmd.ExecuteReader())
                        {
                            while (sqlRead.Read())
                            {
                                Category c = new Category();
                                // The id is read as a 32-bit integer and cast to uint.
                                c.CategoryId = (uint)sqlRead.GetInt32(0);
                                c.Name = sqlRead.GetString(1);
                                outCategories.Add(c);
                            }
                            sqlRead.Close();
                        }
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to retrieve client categories.");
                return false;
            }

            // Example: rows (3, Games) and (7, Tools) give ALL, Games, Tools. A result that
            // already contains id 0 is left as read.
            if (outCategories.Count == 0 || !outCategories.Exists(c => c.CategoryId == 0))
            {
                outCategories.Insert(0, new Category() { CategoryId = 0, Name = "ALL" });
            }

            return true;
        }

        /// <summary>
        /// Pages through downloaded apps that belong to at least one folder. The query joins
        /// nev_folder_apps, so an app with no folder link never appears. One FROM/WHERE/ORDER BY
        /// text is shared by a count query and a select query, so totalRowCount covers every match
        /// while the list holds only the requested page.
        /// </summary>
        public static bool Downloads_Get(ClientDownloadParameter p, out List<ClientDownload> outDownloads, out long totalRowCount, out string errorMsg)
        {
            outDownloads = new List<ClientDownload>();
            totalRowCount = 0;
            errorMsg = string.Empty;

            string sqlSelect = "SELECT DISTINCT d.*";
            string sqlCount = "SELECT count(*) as totalRowCount";
            // Uses SQLite's LIMIT offset,count form. SkipRecords 20 and RecordsPerPage 10 give
            // limit 20,10, which returns rows 21 to 30. A RecordsPerPage of 0 or less drops the
            // limit and returns all rows.
            string sqlLimit = (p.RecordsPerPage > 0) ? "limit " + p.SkipRecords + "," + p.RecordsPerPage : string.Empty;
            StringBuilder sqlFrom = new StringBuilder();
            List<SQLiteParameter> parms = new List<SQLiteParameter>();

            sqlFrom.Append(" FROM nev_downloaded_apps d JOIN nev_folder_apps fa ON d.appId = fa.appId ");

            // In this method hasWhere is true while no WHERE has been written yet. The first
            // filter writes WHERE and clears the flag; every later filter writes AND.
            bool hasWhere = true;
            // The name filter is a prefix match. After the text passes through FixSqlWildCards it
            // gets a trailing %, so 'Ca' matches names that start with Ca.
            if (!string.IsNullOrEmpty(p.FilterName))
            {
                if (hasWhere)
                {
                    sqlFrom.Append("WHERE ");
                    hasWhere = false;
                }
                sqlFrom.Append("d.name LIKE @name ");
                parms.Add(new SQLiteParameter("@name", p.FilterName.FixSqlWildCards() + "%"));
            }
            if (p.FilterProducts != null && p.FilterProducts.Count > 0)
            {
                if (hasWhere)
                {
                    sqlFrom.Append("WHERE ");
                    hasWhere = false;
                }
                else
                {
                    sqlFrom.Append("AND ");
                }

                // Product ids are written into the SQL text through ToStringList rather than bound
                // as parameters.
                sqlFrom.Append("d.productId IN (" + p.FilterProducts.ToStringList(",") + ") ");
            }
            // A null or Guid.Empty folder applies no folder filter, and apps from every folder are
            // listed. As a result, the My Favorites folder, whose id is Guid.Empty, cannot be
            // chosen through this filter.
            if (p.FilterFolder.HasValue && p.FilterFolder.Value != Guid.Empty)
            {
                if (hasWhere)
                {
                    sqlFrom.Append("WHERE ");
                    hasWhere = false;
                }
                else
                {
                    sqlFrom.Append("AND ");
                }

                sqlFrom.Append("fa.folderId = @folderId ");
                parms.Add(new SQLiteParameter("@folderId", p.FilterFolder.Value));
            }
            if (p.FilterAppState != null && p.FilterAppState.Count > 0)
            {
                if (hasWhere)
                {
                    sqlFrom.Append("WHERE ");
                    hasWhere = false;
                }
                else
                {
                    sqlFrom.Append("AND ");
                }

                sqlFrom.Append("d.appState IN (" + p.FilterAppState.ToStringList(",", typeof(int)) + ") ");
            }

            // With no Sort value the list is ordered by name. LastPurchased and LastLaunched put
            // the newest first, and any sort value not listed falls back to name.
            if (p.Sort.HasValue)
            {
                sqlFrom.Append("ORDER BY ");
                switch (p.Sort.Value)
                {
                    case ClientDownloadSort.LastPurchased:
                        sqlFrom.Append("d.purchaseDate DESC ");
                        break;
                    case ClientDownloadSort.Category:
                        sqlFrom.Append("d.categoryName ");
                        break;
                    case ClientDownloadSort.LastLaunched:
                        sqlFrom.Append("d.lastRunDate DESC ");
                        break;
                    case ClientDownloadSort.ProductName:
                    default:
                        sqlFrom.Append("d.name ");
                        break;
                }
            }
            else
            {
                sqlFrom.Append("ORDER BY d.name ");
            }

            try
            {
                // The count text omits only the LIMIT, so both queries apply the same filters. The
                // ORDER BY carried into the count does not change the number.
                string finalSelect = sqlSelect + sqlFrom.ToString() + sqlLimit;
                string finalCount = sqlCount + sqlFrom.ToString();
                DataTable downloadedAppsTable = new DataTable();

                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    // Both commands run one after the other on the same open connection. The same
                    // SQLiteParameter objects are added to each command.
                    using (SQLiteCommand sqlCount2 = new SQLiteCommand(finalCount, conn))
                    {
                        foreach (SQLiteParameter sqlParm in parms)
                        {
                            sqlCount2.Parameters.Add(sqlParm);
                        }
                        // count(*) comes back as a 64-bit integer, hence the cast to long.
                        totalRowCount = (long)sqlCount2.ExecuteScalar();
                    }

                    using (SQLiteDataAdapter sqlAdapt = new SQLiteDataAdapter(finalSelect, conn))
                    {
                        foreach (SQLiteParameter sqlParm in parms)
                        {
                            sqlAdapt.SelectCommand.Parameters.Add(sqlParm);
                        }

                        sqlAdapt.Fill(downloadedAppsTable);
                    }

                    conn.Close();
                }

                if (downloadedAppsTable == null)
                {
                    return false;
                }

                // No matches returns true with an empty list. A page past the end also yields an
                // empty list, with totalRowCount still giving the full count.
                if (totalRowCount <= 0)
                {
                    return true;
                }

                foreach (DataRow downloadRow in downloadedAppsTable.Rows)
                {
                    outDownloads.Add(new ClientDownload(downloadRow));
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                // errorMsg is set only on this path. It holds text for the user, while the
                // exception details go to the log.
                errorMsg = "An error occurred while trying to retrieve downloaded apps.  Please try returning to the downloaded apps section, and if your problem persists, please contact support.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pages through the combined installed-and-queued view, so queued products without an
        /// installed row (dlState 2) are listed too. Unlike Downloads_Get, it joins nev_folder_apps
        /// only when a folder filter is set. Queued-only rows then drop out, because their NULL
        /// appId matches no link.
        /// </summary>
        public static bool Installs_Get(ClientDownloadParameter p, out List<ClientDownload> outDownloads, out long totalRowCount, out string errorMsg)
        {
            outDownloads = new List<ClientDownload>();
            totalRowCount = 0;
            errorMsg = string.Empty;

            string sqlSelect = "SELECT DISTINCT d.*";
            string sqlCount = "SELECT count(*) as totalRowCount";
            string sqlLimit = (p.RecordsPerPage > 0) ? "limit " + p.SkipRecords + "," + p.RecordsPerPage : string.Empty;
            StringBuilder sqlFrom = new StringBuilder();
            List<SQLiteParameter> parms = new List<SQLiteParameter>();

            sqlFrom.Append(" FROM vw_nev_installed_and_downloading_apps d ");
            // Here any FilterFolder value filters, including Guid.Empty, which selects the My
            // Favorites folder. Downloads_Get treats Guid.Empty as no filter.
            if (p.FilterFolder.HasValue)
            {
                sqlFrom.Append("JOIN nev_folder_apps fa ON d.appId = fa.appId");
            }

            // Here hasWhere means a WHERE has already been written. Every fragment starts with a
            // space because the JOIN text above ends without one.
            bool hasWhere = false;
            if (!string.IsNullOrEmpty(p.FilterName))
            {
                sqlFrom.Append((hasWhere) ? " AND " : " WHERE ");
                hasWhere = true;
                sqlFrom.Append("d.name LIKE @name");
                // The name filter matches anywhere in the name: after FixSqlWildCards, 'ca' is
                // wrapped as '%ca%'.
                parms.Add(new SQLiteParameter("@name", "%" + p.FilterName.FixSqlWildCards() + "%"));
            }
            if (p.FilterFolder.HasValue)
            {
                sqlFrom.Append((hasWhere) ? " AND " : " WHERE ");
                hasWhere = true;
                sqlFrom.Append("fa.folderId = @folderId");
                parms.Add(new SQLiteParameter("@folderId", p.FilterFolder.Value));
            }
            if (p.FilterAppState != null && p.FilterAppState.Count > 0)
            {
                sqlFrom.Append((hasWhere) ? " AND " : " WHERE ");
                hasWhere = true;
                sqlFrom.Append("d.appState IN (" + p.FilterAppState.ToStringList(",", typeof(int)) + ")");
            }

            if (p.Sort.HasValue)
            {
                sqlFrom.Append(" ORDER BY ");
                switch (p.Sort.Value)
                {
                    // purchaseDate is the time the app was queued for download (App.QueueDownload).
                    case ClientDownloadSort.LastPurchased:
                    case ClientDownloadSort.DateInstalled:
                        sqlFrom.Append("d.purchaseDate DESC ");
                        break;
                    case ClientDownloadSort.LastLaunched:
                    // DateLastUsed and LastLaunched both sort by lastRunDate, newest first.
                    case ClientDownloadSort.DateLastUsed:
                        sqlFrom.Append("d.lastRunDate DESC ");
                        break;
                    // The alias fa exists only when the folder join above was added, so without a
                    // folder filter this sort falls back to name.
                    case ClientDownloadSort.AddedToFolder:
                        // A folder link has no date; the newest link has the highest rowid.
                        sqlFrom.Append(p.FilterFolder.HasValue ? "fa.rowid DESC " : "d.name ");
                        break;
                    case ClientDownloadSort.Category:
                        sqlFrom.Append("d.categoryName ");
                        break;
                    case ClientDownloadSort.ProductName:
                    default:
                        sqlFrom.Append("d.name ");
                        break;
                }
            }
            else
            {
                sqlFrom.Append(" ORDER BY d.name ");
            }
            try
            {
                string finalSelect = sqlSelect + sqlFrom.ToString() + sqlLimit;
                string finalCount = sqlCount + sqlFrom.ToString();
                DataTable downloadedAppsTable = new DataTable();

                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteCommand sqlCount2 = new SQLiteCommand(finalCount, conn))
                    {
                        foreach (SQLiteParameter sqlParm in parms)
                        {
                            sqlCount2.Parameters.Add(sqlParm);
                        }
                        totalRowCount = (long)sqlCount2.ExecuteScalar();
                    }

                    using (SQLiteDataAdapter sqlAdapt = new SQLiteDataAdapter(finalSelect, conn))
                    {
                        foreach (SQLiteParameter sqlParm in parms)
                        {
                            sqlAdapt.SelectCommand.Parameters.Add(sqlParm);
                        }

                        sqlAdapt.Fill(downloadedAppsTable);
                    }

                    conn.Close();
                }

                if (downloadedAppsTable == null)
                {
                    return false;
                }

                if (totalRowCount <= 0)
                {
                    return true;
                }

                foreach (DataRow downloadRow in downloadedAppsTable.Rows)
                {
                    outDownloads.Add(new ClientDownload(downloadRow));
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                errorMsg = "An error occurred while trying to retrieve downloaded apps.  Please try returning to the downloaded apps section, and if your problem persists, please contact support.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first view row for a product. That row may be a downloaded app (dlState 0 or
        /// 1) or a queued-only entry with a NULL appId (dlState 2). Returns null when nothing
        /// matches or the read fails.
        /// </summary>
        public static ClientDownload Downloads_Get(ulong productId)
        {
            StringBuilder sqlFrom = new StringBuilder();
            sqlFrom.Append("SELECT d.* FROM vw_nev_installed_and_downloading_apps d ");
            sqlFrom.Append("WHERE d.productId = " + productId.ToString());
            try
            {
                DataTable downloadedAppsTable = new DataTable();
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteDataAdapter sqlAdapt = new SQLiteDataAdapter(sqlFrom.ToString(), conn))
                    {
                        sqlAdapt.Fill(downloadedAppsTable);
                    }

                    conn.Close();
                }

                if (downloadedAppsTable == null || downloadedAppsTable.Rows.Count <= 0)
                {
                    return null;
                }

                return new ClientDownload(downloadedAppsTable.Rows[0]);
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                return null;
            }
        }
        /// <summary>
        /// Reads the stored app row for one product version directly from nev_downloaded_apps, so
        /// queued-only entries are not found here.
        /// </summary>
        public static ClientDownload Downloads_Get(ulong productId, ulong productVersionId)
        {
            StringBuilder sqlFrom = new StringBuilder();

            sqlFrom.Append("SELECT d.* FROM nev_downloaded_apps d ");
            sqlFrom.AppendFormat("WHERE d.productId = {0} AND d.productVersionId = {1}", productId, productVersionId);
            try
            {
                DataTable downloadedAppsTable = new DataTable();
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteDataAdapter sqlAdapt = new SQLiteDataAdapter(sqlFrom.ToString(), conn))
                    {
                        sqlAdapt.Fill(downloadedAppsTable);
                    }

                    conn.Close();
                }

                if (downloadedAppsTable == null)
                {
                    return null;
                }

                return new ClientDownload(downloadedAppsTable.Rows[0]);
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                return null;
            }
        }

        /// <summary>
        /// Returns the ordinary cart items. outCartItems stays null unless the read succeeded. The
        /// other getters with an out list create their list before reading.
        /// </summary>
        public static bool ShoppingCart_Get(out List<ProductPurchaseRequest> outCartItems)
        {
            outCartItems = null;

            const string sqlFrom = @"SELECT * FROM nev_shopping_cart";

            try
            {
                DataTable cartTable = new DataTable();
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();
                    using (SQLiteDataAdapter sqlAdapt = new SQLiteDataAdapter(sqlFrom.ToString(), conn))
                    {
                        sqlAdapt.Fill(cartTable);
                    }

                    conn.Close();
                }

                if (cartTable == null)
                {
                    return false;
                }

                outCartItems = new List<ProductPurchaseRequest>();
                foreach (DataRow row in cartTable.Rows)
                {
                    ProductPurchaseRequest ci = new ProductPurchaseRequest();
                    // The stored value is unboxed as long first, because a boxed long cannot be
                    // unboxed directly to ulong; the second cast then converts it.
                    ci.ProductId = (ulong)(long)row["productId"];
                    // A NULL gift amount stays null for ordinary cart items, while
                    // ShoppingCart_GetGifts turns a NULL gift amount into 0.
                    ci.GiftAmount = (row.IsNull("giftAmount")) ? null : ((double?)row["giftAmount"]);
                    ci.Quantity = (int)row["quantity"];

                    // Product id 0 is marked ProductType.General. Other items keep whatever
                    // ProductTypeId the ProductPurchaseRequest constructor set.
                    if (ci.ProductId == 0)
                    {
                        ci.ProductTypeId = Belrezo.Common.Collections.ProductType.General;
                    }

                    outCartItems.Add(ci);
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to retrieve shopping cart.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads every gift and every gift item with two queries, then joins them in memory through
        /// giftsById. Each item is added both to its gift's GiftItems and to the flat
        /// outGiftedProducts list. An item whose giftId has no gift row is skipped.
        /// </summary>
        public static bool ShoppingCart_GetGifts(out List<Gift> outGifts, out List<ProductPurchaseRequest> outGiftedProducts)
        {
            outGifts = new List<Gift>();
            outGiftedProducts = new List<ProductPurchaseRequest>();

            const string sqlFromGifts = @"SELECT * FROM nev_shopping_cart_gifts";
            const string sqlFromGiftItems = @"SELECT * FROM nev_shopping_cart_gift_items";

            try
            {
                Dictionary<Guid, Gift> giftsById = new Dictionary<Guid, Gift>();
                DataTable giftsTable = new DataTable();
                DataTable giftItemsTable = new DataTable();
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();
                    using (SQLiteDataAdapter sqlAdapt = new SQLiteDataAdapter(sqlFromGifts, conn))
                    {
                        sqlAdapt.Fill(giftsTable);
                    }
                    using (SQLiteDataAdapter sqlAdapt = new SQLiteDataAdapter(sqlFromGiftItems, conn))
                    {
                        sqlAdapt.Fill(giftItemsTable);
                    }

                    conn.Close();
                }

                if (giftsTable == null || giftItemsTable == null)
                {
                    return false;
                }

                foreach (DataRow row in giftsTable.Rows)
                {
                    Gift g = new Gift();
                    g.GiftId = (Guid)row["giftId"];
                    g.GiftEmail = (string)row["giftEmail"];
                    g.GiftMessage = row["giftMessage"] as string;

                    // Dictionary.Add throws on a repeated key, but giftId is the table's primary
                    // key, so each id arrives only once.
                    giftsById.Add(g.GiftId, g);
                    outGifts.Add(g);
                }

                foreach (DataRow row in giftItemsTable.Rows)
                {
                    ProductPurchaseRequest gi = new ProductPurchaseRequest();
                    gi.ProductId = (ulong)(long)row["productId"];
                    // A NULL gift amount becomes 0 for gift items.
                    gi.GiftAmount = (row.IsNull("giftAmount")) ? 0 : ((double?)row["giftAmount"]);
                    gi.Quantity = (int)row["quantity"];

                    if (gi.ProductId == 0)
                    {
                        gi.ProductTypeId = Belrezo.Common.Collections.ProductType.General;
                    }

                    Guid giftId = (Guid)row["giftId"];
                    Gift g;
                    if (giftsById.TryGetValue(giftId, out g))
                    {
                        g.GiftItems.Add(gi);

                        outGiftedProducts.Add(gi);
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to retrieve shopping cart gifts.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lists every queued download, ordered by appState ascending. An empty queue returns true
        /// with an empty list.
        /// </summary>
        public static bool Downloads_GetQueued(out List<ClientDownload> outDownloads)
        {
            outDownloads = new List<ClientDownload>();
            try
            {
                StringBuilder sqlQuery = new StringBuilder();
                sqlQuery.Append("SELECT d.* FROM nev_download_queue d ");
                sqlQuery.Append("ORDER BY d.appState");

                DataTable downloadedAppsTable = new DataTable();
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteDataAdapter sqlAdapt = new SQLiteDataAdapter(sqlQuery.ToString(), conn))
                    {
                        sqlAdapt.Fill(downloadedAppsTable);
                    }

                    conn.Close();
                }

                if (downloadedAppsTable == null)
                {
                    return false;
                }

                foreach (DataRow downloadRow in downloadedAppsTable.Rows)
                {
                    outDownloads.Add(new ClientDownload(downloadRow));
                }

            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up a product in the combined view, keeping only rows whose installPath is neither
        /// NULL nor empty, and builds the first row found.
        /// </summary>
        public static ClientDownload Installs_Get(ulong productId)
        {
            StringBuilder sqlFrom = new StringBuilder();
            sqlFrom.Append("SELECT d.* FROM vw_nev_installed_and_downloading_apps d ");
            sqlFrom.Append("WHERE d.productId = " + productId.ToString() + " AND (installPath IS NOT NULL AND installPath <> '')");
            try
            {
                DataTable downloadedAppsTable = new DataTable();
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteDataAdapter sqlAdapt = new SQLiteDataAdapter(sqlFrom.ToString(), conn))
                    {
                        sqlAdapt.Fill(downloadedAppsTable);
                    }

                    conn.Close();
                }

                if (downloadedAppsTable == null)
                {
                    return null;
                }

                return new ClientDownload(downloadedAppsTable.Rows[0]);
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                return null;
            }
        }
        /// <summary>
        /// Lists every combined-view row whose exeFileName equals the given name and whose
        /// installPath is not empty. The = comparison uses SQLite's default binary collation, so
        /// letter case must match. Returns null rather than an empty list when nothing matches or
        /// the read fails.
        /// </summary>
        public static List<ClientDownload> Installs_Get(string executableFile)
        {
            StringBuilder sqlFrom = new StringBuilder();
            sqlFrom.Append("SELECT d.* FROM vw_nev_installed_and_downloading_apps d ");
            sqlFrom.Append("WHERE d.exeFileName = @p1 AND (installPath IS NOT NULL AND installPath <> '')");
            try
            {
                DataTable downloadedAppsTable = new DataTable();
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteDataAdapter sqlAdapt = new SQLiteDataAdapter(sqlFrom.ToString(), conn))
                    {
                        sqlAdapt.SelectCommand.Parameters.AddWithValue("@p1", executableFile);
                        sqlAdapt.Fill(downloadedAppsTable);
                    }

                    conn.Close();
                }

                if (downloadedAppsTable == null)
                {
                    return null;
                }

                if (downloadedAppsTable.Rows.Count == 0)
                {
                    return null;
                }

                List<ClientDownload> outList = new List<ClientDownload>();
                for (int i = 0; i < downloadedAppsTable.Rows.Count; i++)
                {
                    outList.Add(new ClientDownload(downloadedAppsTable.Rows[i]));
                }

                return outList;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                return null;
            }
        }
        #endregion

        #region Keys

        /// <summary>
        /// Reads the license keys stored for one product and builds the first row found.
        /// </summary>
        public static EndUserLicenseKey EndUserLicenseKey_Get(ulong productId)
        {
            StringBuilder sqlText = new StringBuilder();
            sqlText.Append("SELECT lks.* FROM nev_license_keys lks ");
            sqlText.Append("WHERE lks.productId = " + productId.ToString());
            try
            {
                DataTable lkTable = new DataTable();
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteDataAdapter sqlAdapt = new SQLiteDataAdapter(sqlText.ToString(), conn))
                    {
                        sqlAdapt.Fill(lkTable);
                    }

                    conn.Close();
                }

                if (lkTable == null)
                {
                    return null;
                }

                return new EndUserLicenseKey(lkTable.Rows[0]);
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                return null;
            }
        }

        /// <summary>
        /// Lists every license key stored for the product. When none is found, it returns true with
        /// an empty list.
        /// </summary>
        public static bool EndUserLicenseKey_Get(ulong productId, out List<EndUserLicenseKey> outLicenseKeys)
        {
            StringBuilder sqlText = new StringBuilder();
            sqlText.Append("SELECT lks.* FROM nev_license_keys lks ");
            sqlText.Append("WHERE lks.productId = " + productId.ToString());
            outLicenseKeys = new List<EndUserLicenseKey>();
            try
            {
                DataTable lkTable = new DataTable();
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteDataAdapter sqlAdapt = new SQLiteDataAdapter(sqlText.ToString(), conn))
                    {
                        sqlAdapt.Fill(lkTable);
                    }

                    conn.Close();
                }

                if (lkTable == null)
                {
                    return false;
                }

                foreach (DataRow row in lkTable.Rows)
                {
                    outLicenseKeys.Add(new EndUserLicenseKey(row));
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save off download data.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes one product from the ordinary cart by id. Gift items holding the same product
        /// are not touched.
        /// </summary>
        public static bool ShoppingCart_Remove(ProductPurchaseRequest dl)
        {
            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteTransaction sqlTran = conn.BeginTransaction())
                    {
                        using (SQLiteCommand sqlCmd = new SQLiteCommand(@"DELETE FROM nev_shopping_cart WHERE productId = @p1;", conn))
                        {
                            sqlCmd.Parameters.AddWithValue("@p1", dl.ProductId);
                            sqlCmd.ExecuteNonQuery();
                        }

                        sqlTran.Commit();
                    }

                    conn.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to delete product off shopping cart.");
                return false;
            }
        }

        /// <summary>
        /// Removes several products from the ordinary cart with one DELETE whose IN list holds
        /// their numeric ids. For example, ids 4 and 11 give IN (4,11).
        /// </summary>
        public static bool ShoppingCart_Remove(List<ProductPurchaseRequest> products)
        {
            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteTransaction sqlTran = conn.BeginTransaction())
                    {
                        StringBuilder productIds = new StringBuilder();
                        for (int i = 0; i < products.Count; i++)
                        {
                            if (i != 0)
                            {
                                productIds.Append(",");
                            }
                            productIds.Append(products[i].ProductId.ToString());
                        }

                        using (SQLiteCommand sqlCmd = new SQLiteCommand(@"DELETE FROM nev_shopping_cart WHERE productId IN (" + productIds.ToString() + ");", conn))
                        {
                            sqlCmd.ExecuteNonQuery();
                        }

                        sqlTran.Commit();
                    }

                    conn.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to delete product off shopping cart.");
                return false;
            }
        }

        public static bool ShoppingCart_Remove(List<Gift> gifts)
        {
            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteTransaction sqlTran = conn.BeginTransaction())
                    {
                        using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                        {
                            StringBuilder giftIds = new StringBuilder();
                            for (int i = 0; i < gifts.Count; i++)
                            {
                                if (i != 0)
                                {
                                    giftIds.Append(",");
                                }
                                giftIds.Append("@p" + i.ToString());
                                sqlCmd.Parameters.AddWithValue("@p" + i.ToString(), gifts[i].GiftId);
                            }

                            sqlCmd.CommandText = @"DELETE FROM nev_shopping_cart_gift_items WHERE giftId IN (" + giftIds.ToString() + "); DELETE FROM nev_shopping_cart_gifts WHERE giftId IN (" + giftIds.ToString() + ");";
                            sqlCmd.ExecuteNonQuery();

                        }

                        sqlTran.Commit();
                    }

                    conn.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to delete product off shopping cart.");
                return false;
            }
        }

        public static bool ShoppingCart_Remove(Guid giftId, List<ProductPurchaseRequest> giftedProducts)
        {
            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteTransaction sqlTran = conn.BeginTransaction())
                    {
                        using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                        {
                            sqlCmd.Parameters.AddWithValue("@p0", giftId);

                            StringBuilder productIds = new StringBuilder();
                            for (int i = 0; i < giftedProducts.Count; i++)
                            {
                                if (i != 0)
                                {
                                    productIds.Append(",");
                                }
                                productIds.Append("@p" + (i + 1).ToString());
                                sqlCmd.Parameters.AddWithValue("@p" + (i + 1).ToString(), giftedProducts[i].ProductId);
                            }

                            sqlCmd.CommandText = @"DELETE FROM nev_shopping_cart_gift_items WHERE giftId = @p0 AND productId IN (" + productIds.ToString() + ");";
                            sqlCmd.ExecuteNonQuery();
                        }

                        sqlTran.Commit();
                    }

                    conn.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to delete product off shopping cart.");
                return false;
            }
        }

        /// <summary>
        /// Removes a single product from one gift. Other gifts holding the same product keep it.
        /// </summary>
        public static bool ShoppingCart_Remove(Guid giftId, ProductPurchaseRequest giftedProduct)
        {
            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteTransaction sqlTran = conn.BeginTransaction())
                    {
                        using (SQLiteCommand sqlCmd = new SQLiteCommand(conn))
                        {
                            sqlCmd.Parameters.AddWithValue("@p0", giftId);
                            sqlCmd.Parameters.AddWithValue("@p1", giftedProduct.ProductId);
                            sqlCmd.CommandText = @"DELETE FROM nev_shopping_cart_gift_items WHERE giftId = @p0 AND productId = @p1;";
                            sqlCmd.ExecuteNonQuery();
                        }

                        sqlTran.Commit();
                    }

                    conn.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to delete product off shopping cart.");
                return false;
            }
        }

        /// <summary>
        /// Empties the ordinary cart, the gifts and the gift items. All three deletes run on one
        /// connection inside one transaction, so they commit together.
        /// </summary>
        public static bool ShoppingCart_RemoveAll()
        {
            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteTransaction sqlTran = conn.BeginTransaction())
                    {
                        using (SQLiteCommand sqlCmd = new SQLiteCommand(@"DELETE FROM nev_shopping_cart;", conn))
                        {
                            sqlCmd.ExecuteNonQuery();
                        }

                        using (SQLiteCommand sqlCmd = new SQLiteCommand(@"DELETE FROM nev_shopping_cart_gifts;", conn))
                        {
                            sqlCmd.ExecuteNonQuery();
                        }

                        using (SQLiteCommand sqlCmd = new SQLiteCommand(@"DELETE FROM nev_shopping_cart_gift_items;", conn))
                        {
                            sqlCmd.ExecuteNonQuery();
                        }

                        sqlTran.Commit();
                    }

                    conn.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to remove all shopping cart items.");
                return false;
            }
        }

        /// <summary>
        /// Drops the queue row for one product version, deletes the downloaded file if it exists,
        /// and removes the file's folder once no files are left in it. The file and folder removal
        /// happens before the commit and is not undone if the commit does not happen.
        /// </summary>
        public static bool Download_Remove(ClientDownload dl, bool removeFile)
        {
            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteTransaction sqlTran = conn.BeginTransaction())
                    {
                        using (SQLiteCommand sqlCmd = new SQLiteCommand(@"DELETE FROM nev_download_queue WHERE productId = @p1 AND productVersionId = @p2;", conn))
                        {
                            sqlCmd.Parameters.AddWithValue("@p1", dl.ProductId);
                            sqlCmd.Parameters.AddWithValue("@p2", dl.ProductVersionId);
                            sqlCmd.ExecuteNonQuery();
                        }

                        if (File.Exists(dl.DownloadPath))
                        {
                            File.Delete(dl.DownloadPath);
                        }
                        string dirPath = Path.GetDirectoryName(dl.DownloadPath);
                        // Directory.GetFiles counts only files directly in the folder.
                        // Directory.Delete is not recursive and throws when subfolders remain;
                        // that ends in the catch and a false result.
                        if (Directory.Exists(dirPath) && Directory.GetFiles(dirPath).Length <= 0)
                        {
                            Directory.Delete(dirPath);
                        }

                        sqlTran.Commit();
                    }

                    conn.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to delete product off download data.");
                return false;
            }
        }

        public static bool Installs_Delete(Guid appId)
        {
            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();
                    using (SQLiteCommand sqlCmd = new SQLiteCommand(@"DELETE FROM nev_downloaded_apps WHERE appId = @p1; DELETE FROM nev_folder_apps WHERE appId = @p1;", conn))
                    {
                        sqlCmd.Parameters.AddWithValue("@p1", appId);
                        sqlCmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to delete product off download data.");
                return false;
            }
        }

        /// <summary>
        /// Deletes the app row, its folder links and any category folder left without apps. For
        /// unmanaged apps it then commits. Otherwise it runs the app's uninstaller while those
        /// deletes are still uncommitted, commits on success and rolls back on failure. The bool
        /// reports only whether this code threw: an uninstall that ran and failed still returns
        /// true and is reported through ContentUninstallFailed.
        /// </summary>
        public bool Installs_UninstallApp(ClientDownload dl)
        {
            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();
                    using (SQLiteTransaction sqlTran = conn.BeginTransaction())
                    {
                        using (SQLiteCommand sqlCmd = new SQLiteCommand(@"DELETE FROM nev_downloaded_apps WHERE appId = @p1; DELETE FROM nev_folder_apps WHERE appId = @p1;", conn))
                        {
                            sqlCmd.Parameters.AddWithValue("@p1", dl.AppId);
                            sqlCmd.ExecuteNonQuery();
                        }

                        // Folders that have a category and no remaining app links are removed.
                        // Folders without a category stay, even when empty.
                        using (SQLiteCommand sqlCmd = new SQLiteCommand(@"DELETE FROM nev_folders WHERE folderId NOT IN (SELECT DISTINCT folderId FROM nev_folder_apps) AND (categoryId IS NOT NULL)", conn))
                        {
                            sqlCmd.ExecuteNonQuery();
                        }

                        if (dl.IsUnmanaged)
                        {
                            sqlTran.Commit();
                            // For unmanaged apps no uninstaller runs; only the database rows go,
                            // and the completion event fires with null event args.
                            UninstallComplete(this, null);
                        }
                        else
                        {
                            // The uninstaller runs synchronously. A non-zero result rolls back the
                            // row deletes, so the app stays listed.
                            int returnResult = PerformUninstallAndShutdown(dl.InstallPath);
                            if (returnResult != 0)
                            {
                                sqlTran.Rollback();
                                OnContentUninstallFailed(EventArgs.Empty);
                            }
                            else
                            {
                                sqlTran.Commit();
                                OnContentUninstallComplete(null);
                            }
                        }
                    }

                    conn.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to delete product off download data.");
                // A thrown exception also raises ContentUninstallFailed, so listeners are told of
                // a failure whether it came from the uninstaller result or from an exception.
                OnContentUninstallFailed(EventArgs.Empty);
                return false;
            }
        }

        /// <summary>
        /// Carries the sender and progress args through unchanged. It is raised only when a handler
        /// is attached.
        /// </summary>
        public event UninstallProgressEventHandler ContentUninstallProgress;
        private void UninstallProgress(object sender, System.Management.ProgressEventArgs e)
        {
            if (ContentUninstallProgress != null)
                ContentUninstallProgress(sender, e);
        }
        public delegate void UninstallProgressEventHandler(object sender, System.Management.ProgressEventArgs e);

        public event UninstallCompleteEventHandler ContentUninstallComplete;
        private void UninstallComplete(object sender, System.Management.CompletedEventArgs e)
        {
            if (ContentUninstallComplete != null)
                ContentUninstallComplete(sender, e);
        }
        public delegate void UninstallCompleteEventHandler(object sender, System.Management.CompletedEventArgs e);

        /// <summary>
        /// Raises ContentUninstallProgress with this instance as the sender, only when a handler is
        /// attached.
        /// </summary>
        protected virtual void OnContentUninstallProgress(System.Management.ProgressEventArgs e)
        {
            if (ContentUninstallProgress != null)
                ContentUninstallProgress(this, e);
        }
        /// <summary>
        /// Raises ContentUninstallComplete with this instance as the sender. Installs_UninstallApp
        /// passes null args.
        /// </summary>
        protected virtual void OnContentUninstallComplete(CompletedEventArgs e)
        {
            if (ContentUninstallComplete != null)
                ContentUninstallComplete(this, e);
        }

        public event UninstallFailedEventHandler ContentUninstallFailed;
        public delegate void UninstallFailedEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Raises ContentUninstallFailed with this instance as the sender, only when a handler is
        /// attached.
        /// </summary>
        protected virtual void OnContentUninstallFailed(EventArgs e)
        {
            if (ContentUninstallFailed != null)
                ContentUninstallFailed(this, e);
        }
        /// <summary>
        /// Finds and runs the uninstall command for the app under installPath, returning 0 on
        /// success and -1 otherwise. Candidate executables and uninstall registry entries come from
        /// InstallationUtils. Candidates containing 'msiexec.exe /i' in any letter case are
        /// dropped. If exactly one candidate remains it is used; otherwise the UninstallString of
        /// the first registry entry whose InstallLocation appears inside installPath is used.
        /// </summary>
        private int PerformUninstallAndShutdown(string installPath)
        {
            Console.WriteLine("Performing Uninstall for path: " + installPath);
            HashSet<UninstallRegKeys> regKeys;
            HashSet<string> exeFiles;
            InstallationUtils util = new InstallationUtils();
            if (!util.GetUninstallInfo(installPath, out regKeys, out exeFiles))
            {
                Console.WriteLine("Did not find any install path information.");
                return -1;
            }

            // With no candidates and no registry entries there is no command to choose, so the
            // method returns -1.
            if (exeFiles.Count <= 0 && regKeys.Count <= 0)
            {
                Console.WriteLine("No executables found.");
                return -1;
            }

            string uninstallExe = null;

            // Remove any msiexec.exe stuff from the regular path
            HashSet<string> normalFiles = new HashSet<string>();
            foreach (string item in exeFiles)
            {
                if (!item.ToLower().Contains("msiexec.exe /i"))
                {
                    normalFiles.Add(item);
                }
            }
            exeFiles = normalFiles;

            // When zero or several candidates remain after the filter, the registry entries decide
            // instead.
            if (exeFiles.Count == 1)
            {
                uninstallExe = exeFiles.ElementAt(0);
                Console.WriteLine("Found one executable.");
            }
            else
            {
                Console.WriteLine("Found more than one executable.");
                foreach (UninstallRegKeys reg in regKeys)
                {
                    if (!string.IsNullOrEmpty(reg.InstallLocation) && !string.IsNullOrEmpty(installPath))
                    {
                        // The containment test ignores case: installPath C:\Apps\Foo\bin matches
                        // InstallLocation C:\Apps\Foo. The first match ends the loop. Each
                        // non-match clears uninstallExe, so when no entry matches it ends as null
                        // and the method returns -1.
                        if (installPath.ToLower().Contains(reg.InstallLocation.ToLower()))
                        {
                            uninstallExe = reg.UninstallString;
                            break;
                        }
                        else
                        {
                            uninstallExe = null;
                        }
                    }
                }
            }

            if (String.IsNullOrEmpty(uninstallExe))
            {
                return -1;
            }

            // The exit code from PerformUninstall decides the result. 0, 1641 and 3010 count as
            // success and become 0; every other code becomes -1, which makes Installs_UninstallApp
            // roll back.
            int nUninst = util.PerformUninstall(uninstallExe);

            if ((nUninst == 0) || (nUninst == 1641) || (nUninst == 3010))
            {
                return 0;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Reads one setting by exact key. It returns null both when the key is absent and when the
        /// read fails, so callers cannot tell these cases apart.
        /// </summary>
        public static string Settings_Get(string key)
        {
            string value = null;
            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteCommand sqlCmd = new SQLiteCommand("SELECT value FROM nev_settings WHERE key = @p1;", conn))
                    {
                        sqlCmd.Parameters.AddWithValue("@p1", key);
                        using (SQLiteDataReader sqlRead = sqlCmd.ExecuteReader())
                        {
                            if (sqlRead.Read())
                            {
                                value = sqlRead.GetString(0);
                            }
                            sqlRead.Close();
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to retrieve an application setting.");
            }
            return value;
        }

        /// <summary>
        /// Adds or overwrites one setting keyed by key. The value column is NOT NULL, so a null
        /// value makes the insert fail; the failure is logged and the method returns false.
        /// </summary>
        public static bool Settings_Set(string key, string value)
        {
            try
            {
                using (SQLiteConnection conn = ContentManager.GetNewConnection())
                {
                    conn.Open();

                    using (SQLiteCommand sqlCmd = new SQLiteCommand("INSERT OR REPLACE INTO nev_settings (key, value) VALUES (@p1, @p2);", conn))
                    {
                        sqlCmd.Parameters.AddWithValue("@p1", key);
                        sqlCmd.Parameters.AddWithValue("@p2", value);
                        sqlCmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to set an application setting.");
            }
            return false;
        }

        #endregion Keys
    }
}
