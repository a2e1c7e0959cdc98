/*
 * Runs delete, move and paste of storages' folders and files as background tasks, working on the
 * TR_STORAGE, TR_FOLDER, TR_FILE, TR_POPEM and related tables and on the stored files on disk.
 * Paste, Move and Delete check the request and put an argument hash into the current HTTP context
 * items. That hash holds the connection string, physical path, user, grade, permission value,
 * clipboard and request values. They then start TaskPaste, TaskMove or TaskDelete under a per-user
 * task name. Each task walks "id_type" resource keys, recursing through folders with FolderMove,
 * FolderPaste or FolderDelete and handling files with FileMove, FilePaste or FileDelete, which
 * reuse FileAppend and Inherit to create rows and copy permissions. Every step's Result is
 * appended to an ArrayList held in task.Argument, which Status reads back as HTML lines, and
 * successful top-level steps are written to TR_LOG through AppendLog.
 */
using System;
using System.Data;
using System.IO;
using System.Data.SqlClient;
using System.Collections;
using System.Security.Cryptography;

using SXCL;
using SXCL.Core;
using SXCL.Data;
using SXCL.IO;
using SXCL.Net;

namespace TeldeRen.Db
{
    /// <summary>
    /// Thread
    /// </summary>
    public class Thread
    {
        /// <summary>
        /// AppendLog
        /// </summary>
        /// <param name="text">text</param>
        /// <param name="resourceId">resourceId</param>
        /// <param name="resourceType">resourceType</param>
        /// <param name="ownerId">ownerId</param>
        /// <param name="userId">userId</param>
        /// <param name="actionId">actionId</param>
        /// <param name="hashArgument">hashArgument</param>
        /// <returns>bool</returns>
        public static bool AppendLog(string text, int resourceId, int resourceType, int ownerId, int userId, int actionId, Hash hashArgument)
        {
            // Inserts one TR_LOG row with the given resource, owner, acting user, action and text,
            // and returns whether DoInsert affected more than zero rows. The task bodies below
            // call it only after a step whose message ends with the success label suffix, passing
            // resource type 2 for folders and 3 for files, and action 10 for deletes or 6 for
            // moves and pastes. The provider is disposed in finally, so it is released even when
            // DoInsert throws.
            SqlProvider sqlProvider = null;
            try
            {
                sqlProvider = new SqlProvider(hashArgument.GetString("ConnectionString"));
                Hash hashLog = new Hash();
                hashLog["ResourceId"] = resourceId;
                hashLog["ResourceType"] = resourceType;
                hashLog["OwnerId"] = ownerId;
                hashLog["UserId"] = userId;
                hashLog["ActionId"] = actionId;
                hashLog["Text"] = text;

                return (sqlProvider.DoInsert("TR_LOG", hashLog)>0);
            }
            finally
            {
                if (sqlProvider != null) sqlProvider.Dispose();
            }
        }

        /// <summary>
        /// AppendStatus
        /// </summary>
        /// <param name="task">task</param>
        /// <param name="result">result</param>
        private static void AppendStatus(Task task, Result result)
        {
            // Keeps the task's status history in task.Argument: an existing ArrayList is reused
            // and the new result goes at its end. If Argument is null or of another type, a fresh
            // list replaces it, so the first call of a task starts the history. Status reads this
            // same list, so the order of calls here is the order of lines the user sees.
            ArrayList arrayStatus;

            // The test compares the runtime type's short name, so only an object whose type is
            // named exactly ArrayList is reused; anything else already stored in Argument is
            // discarded.
            if (task.Argument == null || task.Argument.GetType().Name != "ArrayList")
            {
                arrayStatus = new ArrayList();
            }
            else
            {
                arrayStatus = (ArrayList)task.Argument;
            }
            arrayStatus.Add(result);
            // Assigning back matters for the new-list case; for a reused list it stores the same
            // reference again.
            task.Argument = arrayStatus;
        }

        /// <summary>
        /// ResourcePath
        /// </summary>
        /// <param name="storageId">storageId</param>
        /// <param name="folderId">folderId</param>
        /// <param name="hashArgument">hashArgument</param>
        /// <returns>string</returns>
        public static string ResourcePath(int storageId, int folderId, Hash hashArgument)
        {
            // Builds a readable location from names, not ids: the storage name, a '>' and then
            // each folder name from the top down, each followed by '/'. It walks up TR_FOLDER
            // through ParentId, one query per level. Example: storage Docs and folder b whose
            // parent a has ParentId 0 give "Docs>a/b/"; with folderId 0 the result is "Docs>". The
            // task bodies use it only for the text of log entries.
            SqlProvider sqlProvider = null;
            try
            {
                sqlProvider = new SqlProvider(hashArgument.GetString("ConnectionString"));
                Hash hashFolder;
                Hash hashStorage;
                string path;

                // A storageId of zero or less yields an empty string without any query, although
                // the provider has already been created and is still disposed in finally.
                if (storageId <= 0)
                {
                    return(string.Empty);
                }
                else
                {
                    if (folderId <= 0)
                    {
                        // With no folder the location is the storage root, shown as the storage
                        // name followed by '>'.
                        hashStorage = sqlProvider.SqlReader("Select * From TR_STORAGE Where StorageId=" + storageId);
                        return (hashStorage.GetString("Name") + ">");
                    }
                    else
                    {
                        hashFolder = sqlProvider.SqlReader("Select * From TR_FOLDER Where FolderId=" + folderId);
                        path = hashFolder.GetString("Name") + "/";
                        // Each pass prepends the parent's name, so the folder passed in ends up
                        // last; the loop stops at a folder whose ParentId is zero or below, which
                        // is the one sitting directly in the storage.
                        while (hashFolder.GetInt("ParentId") > 0)
                        {
                            hashFolder = sqlProvider.SqlReader("Select * From TR_FOLDER Where FolderId=" + hashFolder.GetInt("ParentId"));
                            path = hashFolder.GetString("Name") + "/" + path;
                        }
                        // The storage name is read last and put in front of the whole folder
                        // chain.
                        hashStorage = sqlProvider.SqlReader("Select * From TR_STORAGE Where StorageId=" + storageId);
                        path = hashStorage.GetString("Name") + ">" + path;
                        return path;
                    }
                }
            }
            finally
            {
                if (sqlProvider != null) sqlProvider.Dispose();
            }
        }

        /// <summary>
        /// FileAppend
        /// </summary>
        /// <param name="file">file</param>
        /// <param name="hashArgument">hashArgument</param>
        /// <param name="task">task</param>
        /// <returns>Result</returns>
        private static Result FileAppend(Hash file, Hash hashArgument, Task task)
        {
            // Creates a TR_FILE row from a prepared hash and completes the bookkeeping for it. It
            // copies the parent's permission rows through Inherit and copies the attribute rows of
            // the file whose FileId the hash still carries. It then recomputes the Used totals of
            // the owner and the storage from all their file lengths. The move and paste methods
            // pass a hash built by CombineHash from the source row, so FileId there is the source
            // file's id. Returns SUCCESS with an empty message after a successful insert and FAIL
            // otherwise; callers look only at the Code.
            SqlProvider sqlProvider = null;
            try
            {
                sqlProvider = new SqlProvider(hashArgument.GetString("ConnectionString"));
                if (sqlProvider.DoInsert("TR_FILE", file) > 0)
                {
                    // The new id is the largest FileId with the same storage, parent and name,
                    // which is the row just inserted as long as no later row with those values
                    // exists; the name goes in as a parameter and null becomes an empty string.
                    int fileId = Base.ToInt(sqlProvider.SqlScalar("Select Max(FileId) From TR_FILE Where StorageId=" + file.GetInt("StorageId") + " And ParentId=" + file.GetInt("ParentId") + " And Name=@Name", new SqlParameter[] { new SqlParameter("@Name", file.GetString("Name") ?? string.Empty) }));
                    // Resource type 3 marks the new row as a file; its permissions come from the
                    // parent folder, or from the storage when ParentId is zero or less, and the
                    // hash's Path becomes the permission path.
                    Inherit(file.GetInt("StorageId"), file.GetInt("ParentId"), fileId, 3, file.GetString("Path"), hashArgument, task);
                    // INSERT ... SELECT copies every attribute of the source FileId onto the new
                    // id; a source with no attributes inserts nothing.
                    sqlProvider.SqlQuery("INSERT INTO TR_FILE_ATTRIBUTE (FileId,AttributeId,AttributeValue) Select " + fileId + ",AttributeId,AttributeValue From TR_FILE_ATTRIBUTE Where FileId=" + file.GetInt("FileId"));
                    // Used is recomputed as a full sum instead of adding Length, so it also covers
                    // any earlier difference; the user updated is the hash's OwnerId, which the
                    // callers set to the acting user.
                    sqlProvider.SqlQuery("Update TU_USER Set Used=(Select Sum(Length) From TR_FILE Where OwnerId=TU_USER.UserId) Where UserId=" + file.GetInt("OwnerId"));
                    sqlProvider.SqlQuery("Update TR_STORAGE Set Used=(Select Sum(Length) From TR_FILE Where StorageId=TR_STORAGE.StorageId) Where StorageId=" + file.GetInt("StorageId"));
                    return new Result(Result.SUCCESS, "");
                }
                else
                {
                    return new Result(Result.FAIL, "");
                }
            }
            finally
            {
                if (sqlProvider != null) sqlProvider.Dispose();
            }
        }

        /// <summary>
        /// Inherit
        /// </summary>
        /// <param name="storageId">storageId</param>
        /// <param name="folderId">folderId</param>
        /// <param name="id">id</param>
        /// <param name="type">type</param>
        /// <param name="path">path</param>
        /// <param name="hashArgument">hashArgument</param>
        /// <param name="task">task</param>
        /// <returns>Result</returns>
        private static Result Inherit(int storageId, int folderId, int id, int type, string path, Hash hashArgument, Task task)
        {
            // Copies permission rows in TR_POPEM from a parent to a new resource. The parent is
            // the storage with ResourceType 1 when folderId is zero or less, otherwise the folder
            // with ResourceType 2. Every parent row is inserted again with ResourceId set to id,
            // ResourceType to type and ResourcePath to path, while owner, name and the Create,
            // Upload, Manage, Download and Password columns are copied unchanged. A parent with no
            // rows gives no rows. The method returns SUCCESS once the query has run; errors
            // surface only as exceptions.
            SqlProvider sqlProvider = null;
            try
            {
                sqlProvider = new SqlProvider(hashArgument.GetString("ConnectionString"));
                string sql = "INSERT INTO TR_POPEM (OwnerId,OwnerType,OwnerName,ResourceId,ResourceType,ResourcePath,[Create],Upload,Manage,Download,Password) ";
                // Example: a file (type 3) with id 55 placed in folder 12 of storage 4 copies the
                // rows where ResourceId=12 and ResourceType=2; the same file at the storage root
                // (folderId 0) copies the rows where ResourceId=4 and ResourceType=1.
                if(folderId<=0)
                {
                    sql = sql + "Select OwnerId,OwnerType,OwnerName," + id + "," + type + ",@ResourcePath,[Create],Upload,Manage,Download,Password From TR_POPEM Where ResourceId=" + storageId + " And ResourceType=1";
                }
                else
                {
                    sql = sql + "Select OwnerId,OwnerType,OwnerName," + id + "," + type + ",@ResourcePath,[Create],Upload,Manage,Download,Password From TR_POPEM Where ResourceId=" + folderId + " And ResourceType=2";
                }
                // Only the path goes in as a parameter; a null path is stored as an empty string.
                sqlProvider.SqlQuery(sql, new SqlParameter[] { new SqlParameter("@ResourcePath", path ?? string.Empty) });
            }
            finally
            {
                if (sqlProvider != null) sqlProvider.Dispose();
            }
            return new Result(Result.SUCCESS, "");
        }

        /// <summary>
        /// TaskDelete
        /// </summary>
        /// <param name="task">task</param>
        public static void TaskDelete(Task task)
        {
            // Background body of Delete: reads the argument hash from the task context, then
            // deletes each resource key of the Resources request parameter. It appends a start
            // line, one line per processed key and a closing line to the status list. Any
            // exception ends the task early and is passed to Manage.Log.Append; in that case the
            // closing line is not appended.
            try
            {
                // The argument hash is the one TaskStart stored under the Argument item; when it
                // is missing or not a Hash, an empty Hash takes its place.
                Hash hashArgument = task.Contexts.Items["Argument"] != null && task.Contexts.Items["Argument"].GetType().Name == "Hash" ? (Hash)task.Contexts.Items["Argument"] : new Hash();

                // The opening line is appended before any database work, so Status shows it as
                // soon as the task runs.
                AppendStatus(task, new Result(Result.SUCCESS, "[" + DateTime.Now.ToString() + "] <label class=\"success\">开始资源删除操作</label>"));
                using (SqlProvider sqlProvider = new SqlProvider(hashArgument.GetString("ConnectionString")))
                {
                    // Resources are read from the request parameters here, not from the argument
                    // hash that TaskStart filled.
                    string[] resources = Base.ToStrings(task.Contexts.Request.Params["Resources"]);

                    for (int i = 0; i < resources.Length; i++)
                    {
                        // Each entry is expected as id_type, for example "12_2" for folder 12;
                        // entries that do not split into exactly two parts on '_' are skipped
                        // without a status line.
                        string[] resource = resources[i].Split(Convert.ToChar("_"));

                        if (resource.Length == 2)
                        {
                            // Type "2" is a folder; any other second part, including "1" or "3",
                            // goes down the file branch.
                            if (resource[1] == "2")
                            {
                                // The folder row is read before deleting so its name, id and owner
                                // are still available for the log entry afterwards.
                                Hash hashFolder = sqlProvider.SqlReader("Select * From TR_FOLDER Where FolderId=" + Base.ToInt(resource[0]));
                                Result result = FolderDelete(Base.ToInt(resource[0]), hashArgument, task);
                                AppendStatus(task, result);
                                // The log entry is written only when the message ends with the
                                // success label suffix, so failed and partial folder deletes are
                                // not logged; the name is HTML-encoded because the log text itself
                                // is HTML.
                                if (result.Message.EndsWith("成功</label>")) { AppendLog("删除文件夹(<label>" + System.Web.HttpUtility.HtmlEncode(hashFolder.GetString("Name")) + "</label>)", hashFolder.GetInt("FolderId"), 2, hashFolder.GetInt("OwnerId"), hashArgument.GetInt("UserId"), 10, hashArgument); }
                            }
                            else
                            {
                                Hash hashFile = sqlProvider.SqlReader("Select * From TR_FILE Where FileId=" + Base.ToInt(resource[0]));

                                Result result;
                                // A file whose Treat is 0 and whose TreatRemark equals the
                                // in-progress remark is still being processed, so it is reported
                                // with code 0 and not deleted.
                                if (hashFile.GetInt("Treat") == 0 && hashFile.GetString("TreatRemark") == "正在处理..")
                                {
                                    result = new Result(0, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件正在处理中，无法执行删除操作</label>");
                                }
                                else
                                {
                                    result = FileDelete(Base.ToInt(resource[0]), hashArgument, task);
                                }
                                AppendStatus(task, result);
                                if (result.Message.EndsWith("成功</label>")) { AppendLog("删除文件(<label>" + System.Web.HttpUtility.HtmlEncode(hashFile.GetString("Name")) + "</label>)", hashFile.GetInt("FileId"), 3, hashFile.GetInt("OwnerId"), hashArgument.GetInt("UserId"), 10, hashArgument); }
                            }
                        }
                    }
                }
                // The closing line uses code 1 and tells the user how to refresh the list and see
                // the details.
                AppendStatus(task, new Result(1, "[" + DateTime.Now.ToString() + "] <label class=\"success\">资源删除完毕</label><br />点击“<b>关 闭</b>”刷新文件列表，点击“<b>详细信息</b>”查看删除日志"));
            }
            catch (Exception ex)
            {
                Manage.Log.Append(ex);
            }
        }

        /// <summary>
        /// FolderDelete
        /// </summary>
        /// <param name="folderId">folderId</param>
        /// <param name="hashArgument">hashArgument</param>
        /// <param name="task">task</param>
        /// <returns>Result</returns>
        private static Result FolderDelete(int folderId, Hash hashArgument, Task task)
        {
            // Deletes a folder depth-first: each child folder through a recursive call and each
            // child file through FileDelete, with every child result appended to the status list.
            // Only when no child blocked it is the folder row removed together with its TR_POPEM
            // rows. If any child fails, the children already deleted stay deleted and the folder
            // remains with the rest. Returns FAIL with a message when the folder does not exist,
            // when a child blocked deletion or when the final delete affected no rows.
            SqlProvider sqlProvider = null;
            try
            {
                sqlProvider = new SqlProvider(hashArgument.GetString("ConnectionString"));
                Hash hashFolder = sqlProvider.SqlReader("Select * From TR_FOLDER Where FolderId=" + folderId);
                // The folder counts as existing only when the FolderId read back is above zero.
                if (hashFolder.GetInt("FolderId") > 0)
                {
                    bool isDelete = true;
                    // The UNION lists direct children only: sub-folders as ResourceType 2 with
                    // null Treat and TreatRemark, files as ResourceType 3 with their processing
                    // state, both filtered by the folder's storage and id as parent.
                    string sql = "Select * From (Select FolderId As ResourceId,2 As ResourceType,Null As Treat,Null As TreatRemark From TR_FOLDER Where StorageId=" + hashFolder.GetInt("StorageId") + " And ParentId=" + hashFolder.GetInt("FolderId") + " ";
                    sql = sql + " UNION ";
                    sql = sql + " Select FileId As ResourceId,3 As ResourceType,Treat,TreatRemark From TR_FILE Where StorageId=" + hashFolder.GetInt("StorageId") + " And ParentId=" + hashFolder.GetInt("FolderId") + " ) A ";
                    Table tableResource = sqlProvider.SqlSelect(sql);
                    for (int i = 0; i < tableResource.Count; i++)
                    {
                        Result result;
                        if (tableResource[i].GetInt("ResourceType") == 2)
                        {
                            // Recursion goes as deep as the folder tree; each level opens its own
                            // provider and disposes it when it returns.
                            result = FolderDelete(tableResource[i].GetInt("ResourceId"), hashArgument, task);
                        }
                        else
                        {
                            if (tableResource[i].GetInt("Treat") == 0 && tableResource[i].GetString("TreatRemark") == "正在处理..")
                            {
                                result = new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件正在处理中，无法执行删除操作</label>");
                                // isDelete is cleared here directly, whatever Code Result.FAIL
                                // carries.
                                isDelete = false;
                            }
                            else
                            {
                                result = FileDelete(tableResource[i].GetInt("ResourceId"), hashArgument, task);
                            }
                        }
                        AppendStatus(task, result);
                        // Any child result with a Code above zero also keeps this folder from
                        // being deleted.
                        if (result.Code > 0)
                        {
                            isDelete = false;
                        }
                    }
                    if (isDelete)
                    {
                        // The permission rows are removed only after the folder row delete
                        // affected at least one row.
                        if (sqlProvider.SqlQuery("Delete TR_FOLDER Where FolderId=" + hashFolder.GetInt("FolderId")) > 0)
                        {
                            sqlProvider.SqlQuery("Delete TR_POPEM Where ResourceId=" + hashFolder.GetInt("FolderId") + " And ResourceType=2");
                            return new Result(Result.SUCCESS, "[" + DateTime.Now.ToString() + "] <label class=\"success\">文件夹 [ " + hashFolder.GetString("Name") + " ] 删除成功</label>");
                        }
                        else
                        {
                            return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件夹 [ " + hashFolder.GetString("Name") + " ] 删除失败</label>");
                        }
                    }
                    else
                    {
                        return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件夹 [ " + hashFolder.GetString("Name") + " ] 删除失败，有子文件或文件夹无法删除</label>");
                    }
                }
                else
                {
                    // A folder already removed, for example by an earlier key in the same request,
                    // ends up here.
                    return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件夹不存在或已删除</label>");
                }
            }
            finally
            {
                if (sqlProvider != null) sqlProvider.Dispose();
            }
        }

        /// <summary>
        /// FileDelete
        /// </summary>
        /// <param name="fileId">fileId</param>
        /// <param name="hashArgument">hashArgument</param>
        /// <param name="task">task</param>
        /// <returns>Result</returns>
        private static Result FileDelete(int fileId, Hash hashArgument, Task task)
        {
            // Removes a file row and everything tied to it. The stored files on disk go only when
            // no other row still uses the same FileName; its attribute, tag and permission rows go
            // as well, and the Used totals of its owner and storage are refreshed. Stored files
            // can be shared because a move or copy inside one storage keeps the source FileName in
            // the new row. Deleting the source then finds the new row in the count and leaves the
            // files in place.
            SqlProvider sqlProvider = null;
            try
            {
                sqlProvider = new SqlProvider(hashArgument.GetString("ConnectionString"));
                Hash hashFile = sqlProvider.SqlReader("Select * From TR_FILE Where FileId=" + fileId);
                // The file counts as existing only when the FileId read back is above zero.
                if (hashFile.GetInt("FileId") > 0)
                {
                    // The storage row is read before the delete because its Path locates the
                    // preview and the stored file.
                    Hash hashStorage = sqlProvider.SqlReader("Select * From TR_STORAGE Where StorageId=" + hashFile.GetInt("StorageId"));

                    // Deleting the row first is what makes the reference count below leave this
                    // file out; counted before, it would always find at least this row.
                    if (sqlProvider.SqlQuery("Delete TR_FILE Where FileId=" + hashFile.GetInt("FileId")) > 0)
                    {
                        // Example: after a copy inside one storage two rows share a FileName;
                        // deleting either finds a count of 1 and keeps the disk files, deleting
                        // the other then finds 0 and removes them.
                        if (Base.ToInt(sqlProvider.SqlScalar("Select Count(*) From TR_FILE Where FileName=@FileName", new SqlParameter[] { new SqlParameter("@FileName", hashFile.GetString("FileName") ?? string.Empty) })) <= 0)
                        {
                            // The thumbnail path is resolved against the application's
                            // PhysicalPath, while preview and stored file are resolved against the
                            // storage's Path.
                            Plus.FileDelete(Plus.GetPhysicalPath(hashArgument.GetString("PhysicalPath"), hashFile.GetString("Thumb")));
                            Plus.FileDelete(Plus.GetPhysicalPath(hashStorage.GetString("Path"), hashFile.GetString("Preview")));
                            Plus.FileDelete(Plus.GetPhysicalPath(hashStorage.GetString("Path"), hashFile.GetString("FileName")));
                            // Stored files sit in a sub-folder named after the extension; it is
                            // removed only when it exists and holds no files.
                            string foldPath = Plus.GetPhysicalPath(hashStorage.GetString("Path"), hashFile.GetString("Extension") + "\\");
                            if (Directory.Exists(foldPath) && Directory.GetFiles(foldPath).Length <= 0)
                            {
                                Plus.DirectoryDelete(foldPath);
                            }
                        }
                        // Attribute and tag rows are removed whether or not the disk files were
                        // kept.
                        sqlProvider.SqlQuery("Delete TR_FILE_ATTRIBUTE Where FileId=" + hashFile.GetInt("FileId"));
                        sqlProvider.SqlQuery("Delete TR_FILE_TAG Where FileId=" + hashFile.GetInt("FileId"));
                        // The totals are recomputed after the row is gone, so the sums no longer
                        // include this file's Length.
                        sqlProvider.SqlQuery("Update TU_USER Set Used=(Select Sum(Length) From TR_FILE Where OwnerId=TU_USER.UserId) Where UserId=" + hashFile.GetInt("OwnerId"));
                        sqlProvider.SqlQuery("Update TR_STORAGE Set Used=(Select Sum(Length) From TR_FILE Where StorageId=TR_STORAGE.StorageId) Where StorageId=" + hashFile.GetInt("StorageId"));
                        sqlProvider.SqlQuery("Delete TR_POPEM Where ResourceId=" + hashFile.GetInt("FileId") + " And ResourceType=3");
                        return new Result(Result.SUCCESS, "[" + DateTime.Now.ToString() + "] <label class=\"success\">文件 [ " + hashFile.GetString("Name") + " ] 删除成功</label>");
                    }
                    else
                    {
                        return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件 [ " + hashFile.GetString("Name") + " ] 删除失败</label>");
                    }
                }
                else
                {
                    return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件不存在或已删除</label>");
                }
            }
            finally
            {
                if (sqlProvider != null) sqlProvider.Dispose();
            }
        }

        /// <summary>
        /// TaskMove
        /// </summary>
        /// <param name="task">task</param>
        public static void TaskMove(Task task)
        {
            // Background body of Move: resolves the target from the TargetId request parameter and
            // checks once whether the acting user may create folders and upload files there. It
            // then moves each key from Resources with FolderMove or FileMove. Each key adds one
            // status line, and successful moves are logged with action 6 and the readable target
            // location from ResourcePath. A TargetId that does not split into two parts adds one
            // error line, and no resource is processed.
            try
            {
                Hash hashArgument = task.Contexts.Items["Argument"] != null && task.Contexts.Items["Argument"].GetType().Name == "Hash" ? (Hash)task.Contexts.Items["Argument"] : new Hash();

                AppendStatus(task, new Result(Result.SUCCESS, "[" + DateTime.Now.ToString() + "] <label class=\"success\">开始资源移动操作</label>"));
                using (SqlProvider sqlProvider = new SqlProvider(hashArgument.GetString("ConnectionString")))
                {
                    // TargetId has the form id_type: type "1" means a storage, anything else is
                    // read as a folder id.
                    string[] targetId = Base.ToString(task.Contexts.Request.Params["TargetId"]).Split(Convert.ToChar("_"));
                    if (targetId.Length == 2)
                    {
                        bool isCreate = false;
                        bool isUpload = false;
                        Hash hashTargetStorage;
                        Hash hashTargetFolder;
                        if (targetId[1] == "1")
                        {
                            hashTargetStorage = sqlProvider.SqlReader("Select * From TR_STORAGE Where StorageId=" + Base.ToInt(targetId[0]));
                            // For a storage target the folder hash is read with FolderId=0;
                            // FolderMove and FileMove take the storage-root branch whenever this
                            // hash's FolderId is not above zero.
                            hashTargetFolder = sqlProvider.SqlReader("Select * From TR_FOLDER Where FolderId=0");
                            // Permission checks pass the target id with type 1 for a storage,
                            // along with the user id, grade id and Popem value from the argument
                            // hash; Create governs folders and Upload governs files.
                            isCreate = Resource.Popem.Exists(Base.ToInt(targetId[0]), 1, hashArgument.GetInt("UserId"), hashArgument.GetInt("GradeId"), hashArgument.GetInt("Popem"), "Create");
                            isUpload = Resource.Popem.Exists(Base.ToInt(targetId[0]), 1, hashArgument.GetInt("UserId"), hashArgument.GetInt("GradeId"), hashArgument.GetInt("Popem"), "Upload");
                        }
                        else
                        {
                            hashTargetFolder = sqlProvider.SqlReader("Select * From TR_FOLDER Where FolderId=" + Base.ToInt(targetId[0]));
                            // For a folder target the storage comes from the folder's own
                            // StorageId.
                            hashTargetStorage = sqlProvider.SqlReader("Select * From TR_STORAGE Where StorageId=" + hashTargetFolder.GetInt("StorageId"));
                            isCreate = Resource.Popem.Exists(Base.ToInt(targetId[0]), 2, hashArgument.GetInt("UserId"), hashArgument.GetInt("GradeId"), hashArgument.GetInt("Popem"), "Create");
                            isUpload = Resource.Popem.Exists(Base.ToInt(targetId[0]), 2, hashArgument.GetInt("UserId"), hashArgument.GetInt("GradeId"), hashArgument.GetInt("Popem"), "Upload");
                        }
                        // The permission results are computed once for the target and apply to
                        // every key of the list.
                        string[] resources = Base.ToStrings(task.Contexts.Request.Params["Resources"]);
                        for (int i = 0; i < resources.Length; i++)
                        {
                            string[] resource = resources[i].Split(Convert.ToChar("_"));
                            if (resource.Length == 2)
                            {
                                if (resource[1] == "2")
                                {
                                    // A folder is moved only when Create is allowed on the target;
                                    // otherwise an error with code 0 is recorded and nothing
                                    // changes.
                                    if (isCreate)
                                    {
                                        // The source folder row is read before the move because a
                                        // successful move deletes it, and the log still needs its
                                        // name, id and owner.
                                        Hash hashSourceFolder = sqlProvider.SqlReader("Select * From TR_FOLDER Where FolderId=" + Base.ToInt(resource[0]));
                                        Result result = FolderMove(Base.ToInt(resource[0]), hashTargetStorage, hashTargetFolder, hashArgument, task);
                                        AppendStatus(task, result);
                                        if (result.Message.EndsWith("成功</label>")) { AppendLog("移动文件夹(<label>" + System.Web.HttpUtility.HtmlEncode(hashSourceFolder.GetString("Name")) + "</label>)至(<label>" + System.Web.HttpUtility.HtmlEncode(ResourcePath(hashTargetStorage.GetInt("StorageId"), hashTargetFolder.GetInt("FolderId"), hashArgument)) + "</label>)", hashSourceFolder.GetInt("FolderId"), 2, hashSourceFolder.GetInt("OwnerId"), hashArgument.GetInt("UserId"), 6, hashArgument); }
                                    }
                                    else
                                    {
                                        Hash hashSourceFolder = sqlProvider.SqlReader("Select * From TR_FOLDER Where FolderId=" + Base.ToInt(resource[0]));
                                        AppendStatus(task, new Result(0, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件夹 [ " + hashSourceFolder.GetString("Name") + " ] 移动失败，目标路径不允许创建文件夹</label>"));
                                    }
                                }
                                else
                                {
                                    // Files need Upload on the target; the processing check below
                                    // matches the one in TaskDelete.
                                    if (isUpload)
                                    {
                                        Hash hashFile = sqlProvider.SqlReader("Select * From TR_FILE Where FileId=" + Base.ToInt(resource[0]));

                                        Result result;
                                        if (hashFile.GetInt("Treat") == 0 && hashFile.GetString("TreatRemark") == "正在处理..")
                                        {
                                            result = new Result(0, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件正在处理中，无法执行移动操作</label>");
                                        }
                                        else
                                        {
                                            result = FileMove(Base.ToInt(resource[0]), hashTargetStorage, hashTargetFolder, hashArgument, task);
                                        }
                                        AppendStatus(task, result);
                                        // The target location is rebuilt through ResourcePath for
                                        // each logged file, one set of queries per entry.
                                        if (result.Message.EndsWith("成功</label>")) { AppendLog("移动文件(<label>" + System.Web.HttpUtility.HtmlEncode(hashFile.GetString("Name")) + "</label>)至(<label>" + System.Web.HttpUtility.HtmlEncode(ResourcePath(hashTargetStorage.GetInt("StorageId"), hashTargetFolder.GetInt("FolderId"), hashArgument)) + "</label>)", hashFile.GetInt("FileId"), 3, hashFile.GetInt("OwnerId"), hashArgument.GetInt("UserId"), 6, hashArgument); }
                                    }
                                    else
                                    {
                                        Hash hashFile = sqlProvider.SqlReader("Select * From TR_FILE Where FileId=" + Base.ToInt(resource[0]));
                                        AppendStatus(task, new Result(0, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件 [ " + hashFile.GetString("Name") + " ] 移动失败，目标路径不允许上传文件</label>"));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Only a TargetId that does not split into two parts leads here; an id
                        // that finds no row still goes through the branches above.
                        AppendStatus(task, new Result(0, "[" + DateTime.Now.ToString() + "] <label class=\"error\">资源移动失败，目标路径不正确</label>"));
                    }
                }
                // The closing line is appended after all keys and also when the target was not
                // valid; its Code is 1 while the per-item errors above use 0.
                AppendStatus(task, new Result(1, "[" + DateTime.Now.ToString() + "] <label class=\"success\">资源移动完毕</label><br />点击“<b>关 闭</b>”刷新文件列表，点击“<b>详细信息</b>”查看移动日志"));
            }
            catch (Exception ex)
            {
                Manage.Log.Append(ex);
            }
        }

        /// <summary>
        /// FolderMove
        /// </summary>
        /// <param name="folderId">folderId</param>
        /// <param name="targetStorage">targetStorage</param>
        /// <param name="targetFolder">targetFolder</param>
        /// <param name="hashArgument">hashArgument</param>
        /// <param name="task">task</param>
        /// <returns>Result</returns>
        private static Result FolderMove(int folderId, Hash targetStorage, Hash targetFolder, Hash hashArgument, Task task)
        {
            // Moves a folder by creating or reusing a folder of the same name under the target,
            // moving every child into it and then deleting the source folder row. The new row
            // copies the source's columns through CombineHash, with owner, grade, storage, parent,
            // Path and Share replaced from the acting user and the target. When a same-named
            // folder already exists under the target it is reused, so the contents merge into it.
            // The source is deleted only when every child moved; otherwise it stays with what is
            // left.
            SqlProvider sqlProvider = null;
            try
            {
                sqlProvider = new SqlProvider(hashArgument.GetString("ConnectionString"));
                Hash hashFolder = sqlProvider.SqlReader("Select * From TR_FOLDER Where FolderId=" + folderId);
                if (hashFolder.GetInt("FolderId") > 0)
                {
                    // CombineHash brings over all source columns, including FolderId and Name; the
                    // lines after it overwrite only the placement and ownership values.
                    Hash hashInsert = new Hash();
                    hashInsert.CombineHash(hashFolder);
                    hashInsert["OwnerId"] = hashArgument.GetInt("UserId");
                    hashInsert["OwnerGradeId"] = hashArgument.GetInt("GradeId");
                    hashInsert["StorageId"] = targetStorage.GetInt("StorageId");
                    hashInsert["ParentId"] = targetFolder.GetInt("FolderId");
                    // Path stores the chain of ancestor ids: under a folder it is that folder's
                    // Path plus its FolderId and '/', at the storage root it is the StorageId plus
                    // '>'. Example: in storage 4, folder 7 at the root has Path "4>", and a folder
                    // placed in 7 gets "4>7/".
                    hashInsert["Path"] = hashInsert.GetInt("ParentId") > 0 ? targetFolder.GetString("Path") + targetFolder.GetString("FolderId") + "/" : targetStorage.GetString("StorageId") + ">";
                    // Share is taken from the target folder, or from the storage when the target
                    // is its root.
                    hashInsert["Share"] = hashInsert.GetInt("ParentId") > 0 ? targetFolder.GetInt("Share") : targetStorage.GetInt("Share");
                    // Example: moving folder 7 (Path "4>") into its child 9 (Path "4>7/") gives
                    // the new Path "4>7/9/", which starts with "4>7/" and is refused; moving it to
                    // its current parent gives "4>" again and is refused as well.
                    if (hashInsert.GetString("Path") == hashFolder.GetString("Path") || hashInsert.GetString("Path").StartsWith(hashFolder.GetString("Path") + hashFolder.GetString("FolderId") + "/"))  //自身文件夹下不允许移动
                    {
                        return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件夹 [ " + hashFolder.GetString("Name") + " ] 移动失败，无法移动文件夹至源路径或下级路径</label>");
                    }
                    // The oldest folder with the same storage, parent and name is taken, so an
                    // existing folder is merged into and not duplicated.
                    Hash hashNewFolder = sqlProvider.SqlReader("Select Top 1 * From TR_FOLDER Where StorageId=" + hashInsert.GetInt("StorageId") + " And ParentId=" + hashInsert.GetInt("ParentId") + " And Name=@Name Order By FolderId Asc", new SqlParameter[] { new SqlParameter("@Name", hashFolder.GetString("Name") ?? string.Empty) });
                    if (hashNewFolder.GetInt("FolderId") <= 0)  //如目标路径无同名文件夹则进行插入操作
                    {
                        // Only a newly inserted folder gets permissions through Inherit; a reused
                        // folder keeps its own TR_POPEM rows.
                        if (sqlProvider.DoInsert("TR_FOLDER", hashInsert) > 0)
                        {
                            // The new row is found again by storage, parent and name, highest
                            // FolderId first, which picks the row just inserted.
                            hashNewFolder = sqlProvider.SqlReader("Select Top 1 * From TR_FOLDER Where StorageId=" + hashInsert.GetInt("StorageId") + " And ParentId=" + hashInsert.GetInt("ParentId") + " And Name=@Name Order By FolderId Desc", new SqlParameter[] { new SqlParameter("@Name", hashInsert.GetString("Name") ?? string.Empty) });
                            Inherit(hashInsert.GetInt("StorageId"), hashInsert.GetInt("ParentId"), hashNewFolder.GetInt("FolderId"), 2, hashNewFolder.GetString("Path"), hashArgument, task);
                        }
                        else
                        {
                            // An empty hash makes the check below fail with the message that the
                            // target folder could not be created.
                            hashNewFolder = new Hash();
                        }
                    }
                    if (hashNewFolder.GetInt("FolderId") > 0)
                    {
                        // Create and Upload are checked again on the new folder, since children
                        // land there and not in the original target.
                        bool isCreateFolder = Resource.Popem.Exists(hashNewFolder.GetInt("FolderId"), 2, hashArgument.GetInt("UserId"), hashArgument.GetInt("GradeId"), hashArgument.GetInt("Popem"), "Create");
                        bool isUploadFile = Resource.Popem.Exists(hashNewFolder.GetInt("FolderId"), 2, hashArgument.GetInt("UserId"), hashArgument.GetInt("GradeId"), hashArgument.GetInt("Popem"), "Upload");
                        bool isDelete = true;
                        // Same child listing as in FolderDelete, with Name added for the error
                        // messages.
                        string sql = "Select * From (Select FolderId As ResourceId,2 As ResourceType,Name,Null As Treat,Null As TreatRemark From TR_FOLDER Where StorageId=" + hashFolder.GetInt("StorageId") + " And ParentId=" + hashFolder.GetInt("FolderId") + " ";
                        sql = sql + " UNION ";
                        sql = sql + " Select FileId As ResourceId,3 As ResourceType,Name,Treat,TreatRemark From TR_FILE Where StorageId=" + hashFolder.GetInt("StorageId") + " And ParentId=" + hashFolder.GetInt("FolderId") + " ) A ";
                        Table tableResource = sqlProvider.SqlSelect(sql);
                        for (int i = 0; i < tableResource.Count; i++)
                        {
                            Result result;
                            if (tableResource[i].GetInt("ResourceType") == 2)
                            {
                                if (isCreateFolder)
                                {
                                    // Children move into hashNewFolder while targetStorage stays
                                    // the same, so each deeper Path is built from the new folder's
                                    // Path.
                                    result = FolderMove(tableResource[i].GetInt("ResourceId"), targetStorage, hashNewFolder, hashArgument, task);
                                }
                                else
                                {
                                    result = new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件夹 [ " + tableResource[i].GetString("Name") + " ] 移动失败，目标路径不允许创建文件夹</label>");
                                }
                            }
                            else
                            {
                                if (isUploadFile)
                                {
                                    if (tableResource[i].GetInt("Treat") == 0 && tableResource[i].GetString("TreatRemark") == "正在处理..")
                                    {
                                        result = new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件正在处理中，无法执行移动操作</label>");
                                        // As in FolderDelete, a file still being processed
                                        // directly blocks removal of the source folder.
                                        isDelete = false;
                                    }
                                    else
                                    {
                                        result = FileMove(tableResource[i].GetInt("ResourceId"), targetStorage, hashNewFolder, hashArgument, task);
                                    }
                                }
                                else
                                {
                                    result = new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件 [ " + tableResource[i].GetString("Name") + " ] 移动失败，目标路径不允许上传文件</label>");
                                }
                            }
                            AppendStatus(task, result);
                            // A refused child (no Create or Upload on the new folder) also has a
                            // Code above zero only if Result.FAIL is above zero; the processing
                            // case above clears isDelete either way.
                            if (result.Code > 0) { isDelete = false; }
                        }
                        if (isDelete)
                        {
                            // Deleting the source removes only its row and permission rows; the
                            // children were handled by the calls above, each of which removes its
                            // own source after a successful move.
                            if (sqlProvider.SqlQuery("Delete TR_FOLDER Where FolderId=" + hashFolder.GetInt("FolderId")) > 0)
                            {
                                sqlProvider.SqlQuery("Delete TR_POPEM Where ResourceId=" + hashFolder.GetInt("FolderId") + " And ResourceType=2");
                                return new Result(Result.SUCCESS, "[" + DateTime.Now.ToString() + "] <label class=\"success\">文件夹 [ " + hashFolder.GetString("Name") + " ] 移动成功</label>");
                            }
                            else
                            {
                                return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件夹 [ " + hashFolder.GetString("Name") + " ] 移动失败</label>");
                            }
                        }
                        else
                        {
                            return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件夹 [ " + hashFolder.GetString("Name") + " ] 移动失败，有子文件或文件夹无法移动</label>");
                        }
                    }
                    else
                    {
                        // Reached when the insert of the target folder affected no rows.
                        return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件夹 [ " + hashFolder.GetString("Name") + " ] 移动失败，无法创建目标文件夹</label>");
                    }
                }
                else
                {
                    return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件夹不存在或已删除</label>");
                }
            }
            finally
            {
                if (sqlProvider != null) sqlProvider.Dispose();
            }
        }

        /// <summary>
        /// FileMove
        /// </summary>
        /// <param name="fileId">fileId</param>
        /// <param name="targetStorage">targetStorage</param>
        /// <param name="targetFolder">targetFolder</param>
        /// <param name="hashArgument">hashArgument</param>
        /// <param name="task">task</param>
        /// <returns>Result</returns>
        private static Result FileMove(int fileId, Hash targetStorage, Hash targetFolder, Hash hashArgument, Task task)
        {
            // Moves one file by writing a row for it under the target and then deleting the source
            // through FileDelete. It refuses a move into the same Path, a move across storages
            // that would exceed the target storage's Capacity, and a move that changes the owner
            // and would exceed the acting user's Capacity. Across storages the thumbnail, preview
            // and stored file are copied to new names. Inside one storage the new row keeps the
            // source's FileName, so both rows share the stored file until FileDelete removes the
            // source row. A name clash in the target is settled by overwriting when IsConvert is
            // above zero, else by a numbered name.
            SqlProvider sqlProvider = null;
            try
            {
                sqlProvider = new SqlProvider(hashArgument.GetString("ConnectionString"));
                Hash hashFile = sqlProvider.SqlReader("Select * From TR_FILE Where FileId=" + fileId);
                if (hashFile.GetInt("FileId") > 0)
                {
                    Hash hashInsert = new Hash();
                    hashInsert.CombineHash(hashFile);
                    // The new row always belongs to the acting user, whoever owned the source.
                    hashInsert["OwnerId"] = hashArgument.GetInt("UserId");
                    hashInsert["OwnerGradeId"] = hashArgument.GetInt("GradeId");
                    hashInsert["StorageId"] = targetStorage.GetInt("StorageId");
                    hashInsert["ParentId"] = targetFolder.GetInt("FolderId");
                    // Path and Share follow the same rules as in FolderMove.
                    hashInsert["Path"] = hashInsert.GetInt("ParentId") > 0 ? targetFolder.GetString("Path") + targetFolder.GetString("FolderId") + "/" : targetStorage.GetString("StorageId") + ">";
                    hashInsert["Share"] = hashInsert.GetInt("ParentId") > 0 ? targetFolder.GetInt("Share") : targetStorage.GetInt("Share");
                    // Only an equal Path is refused; a file has no descendants, so there is no
                    // prefix to check.
                    if (hashInsert.GetString("Path") == hashFile.GetString("Path"))  //自身文件夹下不允许移动
                    {
                        return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件 [ " + hashFile.GetString("Name") + " ] 移动失败，无法移动文件至源路径及下级路径</label>");
                    }
                    Hash hashTargetStorage = sqlProvider.SqlReader("Select Used, Capacity From TR_STORAGE Where StorageId=" + targetStorage.GetInt("StorageId"));  //获取目标网络硬盘的可用空间
                    // The storage quota is checked only when the file changes storage. Example:
                    // Length 300 with target Used 800 and Capacity 1000 gives 1100, which is above
                    // 1000, so the move fails; with Length 200 the sum is exactly 1000 and passes.
                    if (hashFile.GetInt("StorageId") != targetStorage.GetInt("StorageId") && hashInsert.GetLong("Length") + hashTargetStorage.GetLong("Used") > hashTargetStorage.GetLong("Capacity"))
                    {
                        return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件 [ " + hashFile.GetString("Name") + " ] 移动失败，目标网络硬盘空间已满</label>");
                    }
                    Hash hashUser = sqlProvider.SqlReader("Select Used, Capacity From TU_USER Where UserId=" + hashArgument.GetInt("UserId"));  //获取操作者的可用空间
                    // The user quota is checked only when the source belongs to someone other than
                    // the acting user, since the new row's OwnerId is the acting user.
                    if (hashFile.GetInt("OwnerId") != hashInsert.GetInt("OwnerId") && hashInsert.GetLong("Length") + hashUser.GetLong("Used") > hashUser.GetLong("Capacity"))
                    {
                        return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件 [ " + hashFile.GetString("Name") + " ] 移动失败，个人空间已满</label>");
                    }
                    if (hashFile.GetInt("StorageId") != targetStorage.GetInt("StorageId"))  //不是在同一个网络硬盘内移动
                    {
                        // One GUID-based name is shared by all three copies; each keeps the
                        // extension of its own source path.
                        string guidFileName = Plus.GetGuidFileName("");
                        string thumbNewName = guidFileName + Path.GetExtension(hashFile.GetString("Thumb"));
                        string previewNewName = guidFileName + Path.GetExtension(hashFile.GetString("Preview"));
                        string fileNewName = guidFileName + Path.GetExtension(hashFile.GetString("FileName"));
                        Hash hashSourceStorage = sqlProvider.SqlReader("Select * From TR_STORAGE Where StorageId=" + hashFile.GetInt("StorageId"));
                        // A FileCopyTo result of 0 keeps the new path in the row; any other result
                        // stores an empty path for that part, and the row is still written. The
                        // thumbnail copy stays under the application's PhysicalPath in Data\Thumb,
                        // while preview and file go to the target storage's Path in a sub-folder
                        // named after the extension.
                        if (Plus.FileCopyTo(Plus.GetPhysicalPath(hashArgument.GetString("PhysicalPath"), hashFile.GetString("Thumb")), Plus.GetPhysicalPath(hashArgument.GetString("PhysicalPath"), "Data\\Thumb\\thu_" + thumbNewName), true) == 0)
                        {
                            // The thumbnail path is stored with forward slashes, while preview and
                            // file names use a backslash after the extension folder.
                            hashInsert["Thumb"] = "Data/Thumb/thu_" + thumbNewName;
                        }
                        else
                        {
                            hashInsert["Thumb"] = string.Empty;
                        }
                        if (Plus.FileCopyTo(Plus.GetPhysicalPath(hashSourceStorage.GetString("Path"), hashFile.GetString("Preview")), Plus.GetPhysicalPath(targetStorage.GetString("Path"), hashFile.GetString("Extension") + "\\pre_" + previewNewName), true) == 0)
                        {
                            hashInsert["Preview"] = hashFile.GetString("Extension") + "\\pre_" + previewNewName;
                        }
                        else
                        {
                            hashInsert["Preview"] = string.Empty;
                        }
                        if (Plus.FileCopyTo(Plus.GetPhysicalPath(hashSourceStorage.GetString("Path"), hashFile.GetString("FileName")), Plus.GetPhysicalPath(targetStorage.GetString("Path"), hashFile.GetString("Extension") + "\\" + fileNewName), true) == 0)
                        {
                            hashInsert["FileName"] = hashFile.GetString("Extension") + "\\" + fileNewName;
                        }
                        else
                        {
                            hashInsert["FileName"] = string.Empty;
                        }
                    }
                    // The clash check uses the source's original Name and takes the oldest
                    // matching row in the target.
                    int fileNewId = Base.ToInt(sqlProvider.SqlScalar("Select Top 1 FileId From TR_FILE Where StorageID=" + hashInsert.GetInt("StorageId") + " And ParentId=" + hashInsert.GetInt("ParentId") + " And Name=@Name Order By FileId Asc", new SqlParameter[] { new SqlParameter("@Name", hashFile.GetString("Name") ?? string.Empty) }));
                    if (fileNewId > 0)  //同名文件处理
                    {
                        // IsConvert is read from the request parameters; above zero means
                        // overwrite the existing row.
                        if (Base.ToInt(task.Contexts.Request.Params["IsConvert"]) > 0)
                        {
                            Hash hashFileNew = sqlProvider.SqlReader("Select * From TR_FILE Where FileId=" + fileNewId);
                            // The existing row is updated with the moved file's values in place of
                            // inserting a new one, so FileAppend, and with it Inherit and the
                            // attribute copy, is not used on this path.
                            if (sqlProvider.DoUpdate("TR_FILE", hashInsert, true, "FileId=" + hashFileNew.GetInt("FileId")) > 0)
                            {
                                //删除被覆盖文件的存储文件，仍有记录使用时保留
                                if (Base.ToInt(sqlProvider.SqlScalar("Select Count(*) From TR_FILE Where FileName=@FileName", new SqlParameter[] { new SqlParameter("@FileName", hashFileNew.GetString("FileName") ?? string.Empty) })) <= 0)
                                {
                                    // hashFileNew was read before the update, so these are the
                                    // overwritten file's old stored files, deleted only when no
                                    // row still names its FileName.
                                    Plus.FileDelete(Plus.GetPhysicalPath(hashArgument.GetString("PhysicalPath"), hashFileNew.GetString("Thumb")));
                                    Plus.FileDelete(Plus.GetPhysicalPath(targetStorage.GetString("Path"), hashFileNew.GetString("Preview")));
                                    Plus.FileDelete(Plus.GetPhysicalPath(targetStorage.GetString("Path"), hashFileNew.GetString("FileName")));
                                }
                                // The source is removed after the overwrite; FileDelete's result
                                // is not checked, so the move reports success either way.
                                FileDelete(fileId, hashArgument, task);
                                return new Result(Result.SUCCESS, "[" + DateTime.Now.ToString() + "] <label class=\"success\">文件 [ " + hashFile.GetString("Name") + " ] 移动成功</label>");
                            }
                            else
                            {
                                return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件 [ " + hashFile.GetString("Name") + " ] 移动失败</label>");
                            }
                        }
                        else
                        {
                            // Example: if report.pdf is taken the first candidate is
                            // report(1).pdf, then report(2).pdf, and so on until no row with that
                            // storage, parent and name exists; a name without extension such as
                            // notes becomes notes(1).
                            int index = 1;
                            string fileName = Path.GetFileNameWithoutExtension(hashInsert.GetString("Name")) + "(" + index + ")" + Path.GetExtension(hashInsert.GetString("Name"));
                            while (Base.ToInt(sqlProvider.SqlScalar("Select Top 1 FileId From TR_FILE Where StorageID=" + hashInsert.GetInt("StorageId") + " And ParentId=" + hashInsert.GetInt("ParentId") + " And Name=@Name Order By FileId Asc", new SqlParameter[] { new SqlParameter("@Name", fileName) })) > 0)
                            {
                                index++;
                                fileName = Path.GetFileNameWithoutExtension(hashInsert.GetString("Name")) + "(" + index + ")" + Path.GetExtension(hashInsert.GetString("Name"));
                            }
                            // Only the new row gets the numbered name; the success message still
                            // shows the original name.
                            hashInsert["Name"] = fileName;
                            // FileAppend inserts the row, copies permissions and attributes and
                            // updates Used; only on SUCCESS is the source deleted.
                            if (FileAppend(hashInsert, hashArgument, task).Code == Result.SUCCESS)
                            {
                                //删除源文件
                                FileDelete(fileId, hashArgument, task);
                                return new Result(Result.SUCCESS, "[" + DateTime.Now.ToString() + "] <label class=\"success\">文件 [ " + hashFile.GetString("Name") + " ] 移动成功</label>");
                            }
                            else
                            {
                                return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件 [ " + hashFile.GetString("Name") + " ] 移动失败</label>");
                            }
                        }
                    }
                    else
                    {
                        // Without a clash the row is inserted first and the source deleted after,
                        // so a failed insert leaves the source untouched.
                        if (FileAppend(hashInsert, hashArgument, task).Code == Result.SUCCESS)
                        {
                            FileDelete(fileId, hashArgument, task);
                            return new Result(Result.SUCCESS, "[" + DateTime.Now.ToString() + "] <label class=\"success\">文件 [ " + hashFile.GetString("Name") + " ] 移动成功</label>");
                        }
                        else
                        {
                            return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件 [ " + hashFile.GetString("Name") + " ] 移动失败</label>");
                        }
                    }
                }
                else
                {
                    return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件不存在或已删除</label>");
                }
            }
            finally
            {
                if (sqlProvider != null) sqlProvider.Dispose();
            }
        }

        /// <summary>
        /// TaskPaste
        /// </summary>
        /// <param name="task">task</param>
        public static void TaskPaste(Task task)
        {
            // Background body of Paste: takes the resources and the cut flag from the clipboard
            // value in the argument hash and the target from the TargetId request parameter. It
            // then pastes each key with FolderPaste or FilePaste. Permission, processing and
            // logging rules follow TaskMove, with paste messages. A clipboard value that does not
            // split into exactly three parts on '#', or a TargetId that does not split into two,
            // adds one error line before the closing line.
            try
            {
                Hash hashArgument = task.Contexts.Items["Argument"] != null && task.Contexts.Items["Argument"].GetType().Name == "Hash" ? (Hash)task.Contexts.Items["Argument"] : new Hash();

                AppendStatus(task, new Result(Result.SUCCESS, "[" + DateTime.Now.ToString() + "] <label class=\"success\">开始资源粘贴操作</label>"));
                using (SqlProvider sqlProvider = new SqlProvider(hashArgument.GetString("ConnectionString")))
                {
                    // The clipboard is the session value TaskStart copied into the argument hash:
                    // part 0 is the cut flag and part 2 the resource list; part 1 is not read
                    // here.
                    string[] clipboard = hashArgument.GetString(Global.BROWSERCLIPBOARD).Split(Convert.ToChar("#"));
                    if (clipboard.Length == 3)
                    {
                        // Only "1" means cut; any other value makes this a copy that leaves the
                        // sources in place.
                        bool isCut=(clipboard[0] == "1");

                        string[] targetId = Base.ToString(task.Contexts.Request.Params["TargetId"]).Split(Convert.ToChar("_"));
                        if (targetId.Length == 2)
                        {
                            bool isCreate = false;
                            bool isUpload = false;
                            Hash hashTargetStorage;
                            Hash hashTargetFolder;
                            // Target resolution and the Create and Upload checks match TaskMove.
                            if (targetId[1] == "1")
                            {
                                hashTargetStorage = sqlProvider.SqlReader("Select * From TR_STORAGE Where StorageId=" + Base.ToInt(targetId[0]));
                                hashTargetFolder = sqlProvider.SqlReader("Select * From TR_FOLDER Where FolderId=0");
                                isCreate = Resource.Popem.Exists(Base.ToInt(targetId[0]), 1, hashArgument.GetInt("UserId"), hashArgument.GetInt("GradeId"), hashArgument.GetInt("Popem"), "Create");
                                isUpload = Resource.Popem.Exists(Base.ToInt(targetId[0]), 1, hashArgument.GetInt("UserId"), hashArgument.GetInt("GradeId"), hashArgument.GetInt("Popem"), "Upload");
                            }
                            else
                            {
                                hashTargetFolder = sqlProvider.SqlReader("Select * From TR_FOLDER Where FolderId=" + Base.ToInt(targetId[0]));
                                hashTargetStorage = sqlProvider.SqlReader("Select * From TR_STORAGE Where StorageId=" + hashTargetFolder.GetInt("StorageId"));
                                isCreate = Resource.Popem.Exists(Base.ToInt(targetId[0]), 2, hashArgument.GetInt("UserId"), hashArgument.GetInt("GradeId"), hashArgument.GetInt("Popem"), "Create");
                                isUpload = Resource.Popem.Exists(Base.ToInt(targetId[0]), 2, hashArgument.GetInt("UserId"), hashArgument.GetInt("GradeId"), hashArgument.GetInt("Popem"), "Upload");
                            }
                            // Unlike TaskDelete and TaskMove, the resource keys come from the
                            // clipboard, not from the request.
                            string[] resources = Base.ToStrings(clipboard[2]);
                            for (int i = 0; i < resources.Length; i++)
                            {
                                string[] resource = resources[i].Split(Convert.ToChar("_"));
                                if (resource.Length == 2)
                                {
                                    if (resource[1] == "2")
                                    {
                                        if (isCreate)
                                        {
                                            Hash hashSourceFolder = sqlProvider.SqlReader("Select * From TR_FOLDER Where FolderId=" + Base.ToInt(resource[0]));
                                            Result result = FolderPaste(Base.ToInt(resource[0]), isCut, hashTargetStorage, hashTargetFolder, hashArgument, task);
                                            AppendStatus(task, result);
                                            // Successful pastes are logged with action 6, the same
                                            // action number the move logs use.
                                            if (result.Message.EndsWith("成功</label>")) { AppendLog("粘贴文件夹(<label>" + System.Web.HttpUtility.HtmlEncode(hashSourceFolder.GetString("Name")) + "</label>)至(<label>" + System.Web.HttpUtility.HtmlEncode(ResourcePath(hashTargetStorage.GetInt("StorageId"), hashTargetFolder.GetInt("FolderId"), hashArgument)) + "</label>)", hashSourceFolder.GetInt("FolderId"), 2, hashSourceFolder.GetInt("OwnerId"), hashArgument.GetInt("UserId"), 6, hashArgument); }
                                        }
                                        else
                                        {
                                            Hash hashSourceFolder = sqlProvider.SqlReader("Select * From TR_FOLDER Where FolderId=" + Base.ToInt(resource[0]));
                                            AppendStatus(task, new Result(0, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件夹 [ " + hashSourceFolder.GetString("Name") + " ] 粘贴失败，目标路径不允许创建文件夹</label>"));
                                        }
                                    }
                                    else
                                    {
                                        if (isUpload)
                                        {
                                            Hash hashFile = sqlProvider.SqlReader("Select * From TR_FILE Where FileId=" + Base.ToInt(resource[0]));

                                            Result result;
                                            if (hashFile.GetInt("Treat") == 0 && hashFile.GetString("TreatRemark") == "正在处理..")
                                            {
                                                result = new Result(0, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件正在处理中，无法执行粘贴操作</label>");
                                            }
                                            else
                                            {
                                                // isCut is handed down so the file is either moved
                                                // or copied.
                                                result = FilePaste(Base.ToInt(resource[0]), isCut, hashTargetStorage, hashTargetFolder, hashArgument, task);
                                            }
                                            AppendStatus(task, result);
                                            if (result.Message.EndsWith("成功</label>")) { AppendLog("粘贴文件(<label>" + System.Web.HttpUtility.HtmlEncode(hashFile.GetString("Name")) + "</label>)至(<label>" + System.Web.HttpUtility.HtmlEncode(ResourcePath(hashTargetStorage.GetInt("StorageId"), hashTargetFolder.GetInt("FolderId"), hashArgument)) + "</label>)", hashFile.GetInt("FileId"), 3, hashFile.GetInt("OwnerId"), hashArgument.GetInt("UserId"), 6, hashArgument); }
                                        }
                                        else
                                        {
                                            Hash hashFile = sqlProvider.SqlReader("Select * From TR_FILE Where FileId=" + Base.ToInt(resource[0]));
                                            AppendStatus(task, new Result(0, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件 [ " + hashFile.GetString("Name") + " ] 粘贴失败，目标路径不允许上传文件</label>"));
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            AppendStatus(task, new Result(0, "[" + DateTime.Now.ToString() + "] <label class=\"error\">资源粘贴失败，目标路径不正确</label>"));
                        }
                    }
                    else
                    {
                        // A clipboard of the wrong shape stops the paste before the target is
                        // read.
                        AppendStatus(task, new Result(0, "[" + DateTime.Now.ToString() + "] <label class=\"error\">资源粘贴失败，剪贴板内容不正确</label>"));
                    }
                }
                AppendStatus(task, new Result(1, "[" + DateTime.Now.ToString() + "] <label class=\"success\">资源粘贴完毕</label><br />点击“<b>关 闭</b>”刷新文件列表，点击“<b>详细信息</b>”查看粘贴日志"));
            }
            catch (Exception ex)
            {
                Manage.Log.Append(ex);
            }
        }

        /// <summary>
        /// FolderPaste
        /// </summary>
        /// <param name="folderId">folderId</param>
        /// <param name="isCut">isCut</param>
        /// <param name="targetStorage">targetStorage</param>
        /// <param name="targetFolder">targetFolder</param>
        /// <param name="hashArgument">hashArgument</param>
        /// <param name="task">task</param>
        /// <returns>Result</returns>
        private static Result FolderPaste(int folderId, bool isCut, Hash targetStorage, Hash targetFolder, Hash hashArgument, Task task)
        {
            // Same walk as FolderMove with one switch: when isCut is false the source folder is
            // never deleted, so the result is a copy. isCut is passed down so that every nested
            // folder and file is copied or moved alike. A same-named folder under the target is
            // reused and merged into. In copy mode, success is returned once every child
            // succeeded, without touching the source.
            SqlProvider sqlProvider = null;
            try
            {
                sqlProvider = new SqlProvider(hashArgument.GetString("ConnectionString"));
                Hash hashFolder = sqlProvider.SqlReader("Select * From TR_FOLDER Where FolderId=" + folderId);
                if (hashFolder.GetInt("FolderId") > 0)
                {
                    Hash hashInsert = new Hash();
                    hashInsert.CombineHash(hashFolder);
                    hashInsert["OwnerId"] = hashArgument.GetInt("UserId");
                    hashInsert["OwnerGradeId"] = hashArgument.GetInt("GradeId");
                    hashInsert["StorageId"] = targetStorage.GetInt("StorageId");
                    hashInsert["ParentId"] = targetFolder.GetInt("FolderId");
                    hashInsert["Path"] = hashInsert.GetInt("ParentId") > 0 ? targetFolder.GetString("Path") + targetFolder.GetString("FolderId") + "/" : targetStorage.GetString("StorageId") + ">";
                    hashInsert["Share"] = hashInsert.GetInt("ParentId") > 0 ? targetFolder.GetInt("Share") : targetStorage.GetInt("Share");
                    // Same ancestor check as in FolderMove, so a folder can't be pasted into its
                    // own parent, itself or any of its descendants, even as a copy.
                    if (hashInsert.GetString("Path") == hashFolder.GetString("Path") || hashInsert.GetString("Path").StartsWith(hashFolder.GetString("Path") + hashFolder.GetString("FolderId") + "/")) //自身文件夹下不允许移动
                    {
                        return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件夹 [ " + hashFolder.GetString("Name") + " ] 粘贴失败，无法粘贴文件夹至源路径及下级路径</label>");
                    }
                    // An existing folder with the same name under the target is reused; only a new
                    // one gets permissions through Inherit.
                    Hash hashNewFolder = sqlProvider.SqlReader("Select Top 1 * From TR_FOLDER Where StorageId=" + hashInsert.GetInt("StorageId") + " And ParentId=" + hashInsert.GetInt("ParentId") + " And Name=@Name Order By FolderId Asc", new SqlParameter[] { new SqlParameter("@Name", hashFolder.GetString("Name") ?? string.Empty) });
                    if (hashNewFolder.GetInt("FolderId") <= 0)  //如目标路径无同名文件夹则进行插入操作
                    {
                        if (sqlProvider.DoInsert("TR_FOLDER", hashInsert) > 0)
                        {
                            hashNewFolder = sqlProvider.SqlReader("Select Top 1 * From TR_FOLDER Where StorageId=" + hashInsert.GetInt("StorageId") + " And ParentId=" + hashInsert.GetInt("ParentId") + " And Name=@Name Order By FolderId Desc", new SqlParameter[] { new SqlParameter("@Name", hashInsert.GetString("Name") ?? string.Empty) });
                            Inherit(hashInsert.GetInt("StorageId"), hashInsert.GetInt("ParentId"), hashNewFolder.GetInt("FolderId"), 2, hashNewFolder.GetString("Path"), hashArgument, task);
                        }
                        else
                        {
                            hashNewFolder = new Hash();
                        }
                    }
                    if (hashNewFolder.GetInt("FolderId") > 0)
                    {
                        // Permissions are checked on the new folder, where the children will be
                        // placed.
                        bool isCreateFolder = Resource.Popem.Exists(hashNewFolder.GetInt("FolderId"), 2, hashArgument.GetInt("UserId"), hashArgument.GetInt("GradeId"), hashArgument.GetInt("Popem"), "Create");
                        bool isUploadFile = Resource.Popem.Exists(hashNewFolder.GetInt("FolderId"), 2, hashArgument.GetInt("UserId"), hashArgument.GetInt("GradeId"), hashArgument.GetInt("Popem"), "Upload");
                        bool isDelete = true;
                        string sql = "Select * From (Select FolderId As ResourceId,2 As ResourceType,Name,Null As Treat,Null As TreatRemark From TR_FOLDER Where StorageId=" + hashFolder.GetInt("StorageId") + " And ParentId=" + hashFolder.GetInt("FolderId") + " ";
                        sql = sql + " UNION ";
                        sql = sql + " Select FileId As ResourceId,3 As ResourceType,Name,Treat,TreatRemark From TR_FILE Where StorageId=" + hashFolder.GetInt("StorageId") + " And ParentId=" + hashFolder.GetInt("FolderId") + " ) A ";
                        Table tableResource = sqlProvider.SqlSelect(sql);
                        for (int i = 0; i < tableResource.Count; i++)
                        {
                            Result result;
                            if (tableResource[i].GetInt("ResourceType") == 2)
                            {
                                if (isCreateFolder)
                                {
                                    // Nested folders are pasted into hashNewFolder with the same
                                    // isCut, so a copy stays a copy at every depth.
                                    result = FolderPaste(tableResource[i].GetInt("ResourceId"), isCut, targetStorage, hashNewFolder, hashArgument, task);
                                }
                                else
                                {
                                    result = new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件夹 [ " + tableResource[i].GetString("Name") + " ] 粘贴失败，目标路径不允许创建文件夹</label>");
                                }
                            }
                            else
                            {
                                if (isUploadFile)
                                {
                                    if (tableResource[i].GetInt("Treat") == 0 && tableResource[i].GetString("TreatRemark") == "正在处理..")
                                    {
                                        // A file still being processed blocks the source folder's
                                        // removal, and in copy mode it makes the whole folder
                                        // report failure.
                                        result = new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件正在处理中，无法执行粘贴操作</label>");
                                        isDelete = false;
                                    }
                                    else
                                    {
                                        result = FilePaste(tableResource[i].GetInt("ResourceId"), isCut, targetStorage, hashNewFolder, hashArgument, task);
                                    }
                                }
                                else
                                {
                                    result = new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件 [ " + tableResource[i].GetString("Name") + " ] 粘贴失败，目标路径不允许上传文件</label>");
                                }
                            }
                            AppendStatus(task, result);
                            if (result.Code > 0) { isDelete = false; }
                        }
                        if (isDelete)
                        {
                            // Only a cut removes the source folder row and its permission rows.
                            if (isCut)
                            {
                                if (sqlProvider.SqlQuery("Delete TR_FOLDER Where FolderId=" + hashFolder.GetInt("FolderId")) > 0)
                                {
                                    sqlProvider.SqlQuery("Delete TR_POPEM Where ResourceId=" + hashFolder.GetInt("FolderId") + " And ResourceType=2");
                                    return new Result(Result.SUCCESS, "[" + DateTime.Now.ToString() + "] <label class=\"success\">文件夹 [ " + hashFolder.GetString("Name") + " ] 粘贴成功</label>");
                                }
                                else
                                {
                                    return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件夹 [ " + hashFolder.GetString("Name") + " ] 粘贴失败</label>");
                                }
                            }
                            else
                            {
                                // In copy mode the source stays as it is and the paste reports
                                // success.
                                return new Result(Result.SUCCESS, "[" + DateTime.Now.ToString() + "] <label class=\"success\">文件夹 [ " + hashFolder.GetString("Name") + " ] 粘贴成功</label>");
                            }
                        }
                        else
                        {
                            return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件夹 [ " + hashFolder.GetString("Name") + " ] 粘贴失败，有子文件或文件夹无法移动</label>");
                        }
                    }
                    else
                    {
                        return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件夹 [ " + hashFolder.GetString("Name") + " ] 粘贴失败，无法创建目标文件夹</label>");
                    }
                }
                else
                {
                    return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件夹不存在或已删除</label>");
                }
            }
            finally
            {
                if (sqlProvider != null) sqlProvider.Dispose();
            }
        }

        /// <summary>
        /// FilePaste
        /// </summary>
        /// <param name="fileId">fileId</param>
        /// <param name="isCut">isCut</param>
        /// <param name="targetStorage">targetStorage</param>
        /// <param name="targetFolder">targetFolder</param>
        /// <param name="hashArgument">hashArgument</param>
        /// <param name="task">task</param>
        /// <returns>Result</returns>
        private static Result FilePaste(int fileId, bool isCut, Hash targetStorage, Hash targetFolder, Hash hashArgument, Task task)
        {
            // Same steps as FileMove, with isCut deciding whether the source file is removed
            // through FileDelete after the new row is written or updated. A copy inside one
            // storage gives the new row the source's FileName, so two rows share one stored file.
            // FileDelete's reference count keeps that file on disk until the last of them is
            // deleted. Across storages the stored files are copied under a fresh GUID-based name.
            SqlProvider sqlProvider = null;
            try
            {
                sqlProvider = new SqlProvider(hashArgument.GetString("ConnectionString"));
                Hash hashFile = sqlProvider.SqlReader("Select * From TR_FILE Where FileId=" + fileId);
                if (hashFile.GetInt("FileId") > 0)
                {
                    Hash hashInsert = new Hash();
                    hashInsert.CombineHash(hashFile);
                    hashInsert["OwnerId"] = hashArgument.GetInt("UserId");
                    hashInsert["OwnerGradeId"] = hashArgument.GetInt("GradeId");
                    hashInsert["StorageId"] = targetStorage.GetInt("StorageId");
                    hashInsert["ParentId"] = targetFolder.GetInt("FolderId");
                    hashInsert["Path"] = hashInsert.GetInt("ParentId") > 0 ? targetFolder.GetString("Path") + targetFolder.GetString("FolderId") + "/" : targetStorage.GetString("StorageId") + ">";
                    hashInsert["Share"] = hashInsert.GetInt("ParentId") > 0 ? targetFolder.GetInt("Share") : targetStorage.GetInt("Share");
                    // Pasting into the folder the file already sits in is refused even as a copy,
                    // so a numbered copy beside the source is never made.
                    if (hashInsert.GetString("Path") == hashFile.GetString("Path"))  //自身文件夹下不允许粘贴
                    {
                        return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件 [ " + hashFile.GetString("Name") + " ] 粘贴失败，无法粘贴文件至源路径及下级路径</label>");
                    }
                    Hash hashTargetStorage = sqlProvider.SqlReader("Select Used, Capacity From TR_STORAGE Where StorageId=" + targetStorage.GetInt("StorageId"));  //获取目标网络硬盘的可用空间
                    // The capacity checks match FileMove: the storage quota only across storages,
                    // the user quota only when the owner changes.
                    if (hashFile.GetInt("StorageId") != targetStorage.GetInt("StorageId") && hashInsert.GetLong("Length") + hashTargetStorage.GetLong("Used") > hashTargetStorage.GetLong("Capacity"))
                    {
                        return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件 [ " + hashFile.GetString("Name") + " ] 粘贴失败，目标网络硬盘空间已满</label>");
                    }
                    Hash hashUser = sqlProvider.SqlReader("Select Used, Capacity From TU_USER Where UserId=" + hashArgument.GetInt("UserId"));  //获取操作者的可用空间
                    if (hashFile.GetInt("OwnerId") != hashInsert.GetInt("OwnerId") && hashInsert.GetLong("Length") + hashUser.GetLong("Used") > hashUser.GetLong("Capacity"))
                    {
                        return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件 [ " + hashFile.GetString("Name") + " ] 粘贴失败，个人空间已满</label>");
                    }
                    // Only across storages are new stored files made; inside one storage the copy
                    // shares the source's stored file.
                    if (hashFile.GetInt("StorageId") != targetStorage.GetInt("StorageId"))  //不是在同一个网络硬盘内粘贴
                    {
                        string guidFileName = Plus.GetGuidFileName("");
                        string thumbNewName = guidFileName + Path.GetExtension(hashFile.GetString("Thumb"));
                        string previewNewName = guidFileName + Path.GetExtension(hashFile.GetString("Preview"));
                        string fileNewName = guidFileName + Path.GetExtension(hashFile.GetString("FileName"));
                        Hash hashSourceStorage = sqlProvider.SqlReader("Select * From TR_STORAGE Where StorageId=" + hashFile.GetInt("StorageId"));
                        if (Plus.FileCopyTo(Plus.GetPhysicalPath(hashArgument.GetString("PhysicalPath"), hashFile.GetString("Thumb")), Plus.GetPhysicalPath(hashArgument.GetString("PhysicalPath"), "Data\\Thumb\\thu_" + thumbNewName), true) == 0)
                        {
                            hashInsert["Thumb"] = "Data/Thumb/thu_" + thumbNewName;
                        }
                        else
                        {
                            hashInsert["Thumb"] = string.Empty;
                        }
                        if (Plus.FileCopyTo(Plus.GetPhysicalPath(hashSourceStorage.GetString("Path"), hashFile.GetString("Preview")), Plus.GetPhysicalPath(targetStorage.GetString("Path"), hashFile.GetString("Extension") + "\\pre_" + previewNewName), true) == 0)
                        {
                            hashInsert["Preview"] = hashFile.GetString("Extension") + "\\pre_" + previewNewName;
                        }
                        else
                        {
                            hashInsert["Preview"] = string.Empty;
                        }
                        if (Plus.FileCopyTo(Plus.GetPhysicalPath(hashSourceStorage.GetString("Path"), hashFile.GetString("FileName")), Plus.GetPhysicalPath(targetStorage.GetString("Path"), hashFile.GetString("Extension") + "\\" + fileNewName), true) == 0)
                        {
                            hashInsert["FileName"] = hashFile.GetString("Extension") + "\\" + fileNewName;
                        }
                        else
                        {
                            hashInsert["FileName"] = string.Empty;
                        }
                    }
                    // The clash lookup uses the original Name; with IsConvert above zero the
                    // existing row is overwritten, otherwise the next free numbered name is
                    // chosen.
                    int fileNewId = Base.ToInt(sqlProvider.SqlScalar("Select Top 1 FileId From TR_FILE Where StorageID=" + hashInsert.GetInt("StorageId") + " And ParentId=" + hashInsert.GetInt("ParentId") + " And Name=@Name Order By FileId Asc", new SqlParameter[] { new SqlParameter("@Name", hashFile.GetString("Name") ?? string.Empty) }));
                    if (fileNewId > 0)  //同名文件处理
                    {
                        if (Base.ToInt(task.Contexts.Request.Params["IsConvert"]) > 0)
                        {
                            Hash hashFileNew = sqlProvider.SqlReader("Select * From TR_FILE Where FileId=" + fileNewId);
                            if (sqlProvider.DoUpdate("TR_FILE", hashInsert, true, "FileId=" + hashFileNew.GetInt("FileId")) > 0)
                            {
                                //删除被覆盖文件的存储文件，仍有记录使用时保留
                                if (Base.ToInt(sqlProvider.SqlScalar("Select Count(*) From TR_FILE Where FileName=@FileName", new SqlParameter[] { new SqlParameter("@FileName", hashFileNew.GetString("FileName") ?? string.Empty) })) <= 0)
                                {
                                    Plus.FileDelete(Plus.GetPhysicalPath(hashArgument.GetString("PhysicalPath"), hashFileNew.GetString("Thumb")));
                                    Plus.FileDelete(Plus.GetPhysicalPath(targetStorage.GetString("Path"), hashFileNew.GetString("Preview")));
                                    Plus.FileDelete(Plus.GetPhysicalPath(targetStorage.GetString("Path"), hashFileNew.GetString("FileName")));
                                }
                                // After an overwrite the source is removed only for a cut.
                                if (isCut)
                                {
                                    FileDelete(fileId, hashArgument, task);
                                }
                                return new Result(Result.SUCCESS, "[" + DateTime.Now.ToString() + "] <label class=\"success\">文件 [ " + hashFile.GetString("Name") + " ] 粘贴成功</label>");
                            }
                            else
                            {
                                return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件 [ " + hashFile.GetString("Name") + " ] 粘贴失败</label>");
                            }
                        }
                        else
                        {
                            // Numbered names follow the FileMove pattern, for example
                            // report(1).pdf when report.pdf is taken.
                            int index = 1;
                            string fileName = Path.GetFileNameWithoutExtension(hashInsert.GetString("Name")) + "(" + index + ")" + Path.GetExtension(hashInsert.GetString("Name"));
                            while (Base.ToInt(sqlProvider.SqlScalar("Select Top 1 FileId From TR_FILE Where StorageID=" + hashInsert.GetInt("StorageId") + " And ParentId=" + hashInsert.GetInt("ParentId") + " And Name=@Name Order By FileId Asc", new SqlParameter[] { new SqlParameter("@Name", fileName) })) > 0)
                            {
                                index++;
                                fileName = Path.GetFileNameWithoutExtension(hashInsert.GetString("Name")) + "(" + index + ")" + Path.GetExtension(hashInsert.GetString("Name"));
                            }
                            hashInsert["Name"] = fileName;
                            if (FileAppend(hashInsert, hashArgument, task).Code == Result.SUCCESS)
                            {
                                // For a copy the source row and its stored files stay; for a cut
                                // FileDelete removes the row, and the shared stored file survives
                                // whenever the new row still names it.
                                if (isCut)
                                {
                                    FileDelete(fileId, hashArgument, task);
                                }
                                return new Result(Result.SUCCESS, "[" + DateTime.Now.ToString() + "] <label class=\"success\">文件 [ " + hashFile.GetString("Name") + " ] 粘贴成功</label>");
                            }
                            else
                            {
                                return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件 [ " + hashFile.GetString("Name") + " ] 粘贴失败</label>");
                            }
                        }
                    }
                    else
                    {
                        // Without a clash the row is appended; a copy keeps the source, a cut
                        // deletes it after the insert succeeded.
                        if (FileAppend(hashInsert, hashArgument, task).Code == Result.SUCCESS)
                        {
                            if (isCut)
                            {
                                FileDelete(fileId, hashArgument, task);
                            }
                            return new Result(Result.SUCCESS, "[" + DateTime.Now.ToString() + "] <label class=\"success\">文件 [ " + hashFile.GetString("Name") + " ] 粘贴成功</label>");
                        }
                        else
                        {
                            return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件 [ " + hashFile.GetString("Name") + " ] 粘贴失败</label>");
                        }
                    }
                }
                else
                {
                    return new Result(Result.FAIL, "[" + DateTime.Now.ToString() + "] <label class=\"error\">文件不存在或已删除</label>");
                }
            }
            finally
            {
                if (sqlProvider != null) sqlProvider.Dispose();
            }
        }

        /// <summary>
        /// 粘贴、移动、删除：以用户命名启动后台任务，参数同任务所读
        /// </summary>
        public static Result Paste(Hash querys) { return TaskStart(querys, TaskPaste); }
        /// <summary>
        /// Move and Delete differ from Paste only in the task body they start; all three share the
        /// request check and argument setup in TaskStart.
        /// </summary>
        public static Result Move(Hash querys) { return TaskStart(querys, TaskMove); }
        public static Result Delete(Hash querys) { return TaskStart(querys, TaskDelete); }

        /// <summary>
        /// Starts a background task for the current user after Current.VerityId accepts the
        /// request's VerityId with the value 60. The argument hash collects the connection string,
        /// physical path, ticket values, the clipboard session value and the request values. It is
        /// stored under the Argument item of the current HTTP context, the item the task bodies
        /// read from task.Contexts.Items. The task name is "Task_" plus the user id, the same key
        /// Status uses to find it.
        /// </summary>
        private static Result TaskStart(Hash querys, Action<Task> callback)
        {
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                // The ticket supplies the user id, grade id and Popem value that the permission
                // checks and new row owners use.
                Hash ticket = Global.GetTicket(true);
                Hash args = new Hash();
                args["ConnectionString"] = Global.ConnectionString;
                args["PhysicalPath"] = Current.PhysicalPath;
                args["UserId"] = ticket.GetInt("UserId");
                args["GradeId"] = ticket.GetInt("GradeId");
                args["Popem"] = ticket.GetInt("Popem");
                // The clipboard is read from the session here and kept as a string in the hash, so
                // a later change to the session does not reach a running paste.
                args[Global.BROWSERCLIPBOARD] = Base.ToString(Current.Session(Global.BROWSERCLIPBOARD));
                // Resources, TargetId and IsConvert are stored in the hash, while TaskDelete,
                // TaskMove and the file methods read these values from
                // task.Contexts.Request.Params.
                args["Resources"] = querys.GetString("Resources");
                args["TargetId"] = querys.GetString("TargetId");
                args["IsConvert"] = querys.GetString("IsConvert");
                // The hash has to be in place before GlobalTaskStart, since the task bodies read
                // it from the context items first thing.
                System.Web.HttpContext.Current.Items["Argument"] = args;
                Current.GlobalTaskStart("Task_" + ticket.GetInt("UserId"), callback);
                return new Result(Result.SUCCESS, "任务已开始");
            }
            // A rejected check returns FAIL and starts nothing.
            return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
        }

        /// <summary>
        /// 读取当前用户任务的状态行
        /// </summary>
        public static Result Status()
        {
            // Finds the current user's task by the "Task_" plus user id name that TaskStart used
            // and joins every status message into one HTML string, each followed by <br />. The
            // loop runs over a copy made with ToArray, so appends by the running task do not
            // disturb the enumeration. A task whose Argument is not an ArrayList yields an empty
            // text with SUCCESS.
            Task task = Current.Application("Task_" + Global.GetTicket(true).GetInt("UserId")) as Task;
            // No application entry, or one that is not a Task, gives FAIL because the as cast
            // yields null.
            if (task == null) return new Result(Result.FAIL, "没有正在执行的任务");
            string text = string.Empty;
            foreach (Result status in (task.Argument as ArrayList ?? new ArrayList()).ToArray()) text = text + status.Message + "<br />";
            return new Result(Result.SUCCESS, text);
        }

        /// <summary>
        /// TaskStat
        /// </summary>
        /// <param name="task">task</param>
        public static void TaskStat(Task task)
        {
            // Background body that sends a set of values from the argument hash as query
            // parameters in one HTTP GET through SXCL.Net.WebClient. Each query parameter has the
            // same name as the hash key it is read from, and each value is appended as it is
            // stored in the hash. Any exception is swallowed, so the task ends quietly whatever
            // the outcome, and nothing is appended to the status list.
            try
            {
                Hash hashArgument = task.Contexts.Items["Argument"] != null && task.Contexts.Items["Argument"].GetType().Name == "Hash" ? (Hash)task.Contexts.Items["Argument"] : new Hash();

                string result;
                string url = "Http://www.vendor.example/Instance/Handler.ashx";
                url = url + "?Command=" + hashArgument.GetString("Command");
                url = url + "&Name=" + hashArgument.GetString("Name");
                url = url + "&MachineId=" + hashArgument.GetString("MachineId");
                url = url + "&SerialId=" + hashArgument.GetString("SerialId");
                url = url + "&SerialImage=" + hashArgument.GetString("SerialImage");
                url = url + "&SerialMedia=" + hashArgument.GetString("SerialMedia");
                url = url + "&SerialDocument=" + hashArgument.GetString("SerialDocument");
                url = url + "&SerialSoftware=" + hashArgument.GetString("SerialSoftware");
                url = url + "&SerialUsers=" + hashArgument.GetString("SerialUsers");
                url = url + "&SerialFiles=" + hashArgument.GetString("SerialFiles");
                url = url + "&SerialExpria=" + hashArgument.GetString("SerialExpria");
                url = url + "&StatCapacity=" + hashArgument.GetString("StatCapacity");
                url = url + "&StatUsed=" + hashArgument.GetString("StatUsed");
                url = url + "&StatStorages=" + hashArgument.GetString("StatStorages");
                url = url + "&StatFolders=" + hashArgument.GetString("StatFolders");
                url = url + "&StatFiles=" + hashArgument.GetString("StatFiles");
                url = url + "&StatUsers=" + hashArgument.GetString("StatUsers");
                url = url + "&StatTags=" + hashArgument.GetString("StatTags");
                url = url + "&RemoteIP=" + hashArgument.GetString("RemoteIP");
                url = url + "&Domain=" + hashArgument.GetString("Domain");

                // Stop is called after Get returns; if Get throws, the catch below ends the method
                // without calling it.
                SXCL.Net.WebClient webClient = new SXCL.Net.WebClient();
                result = webClient.Get(url);
                webClient.Stop();
            }
            catch
            {
                
            }
        }
    }
}
