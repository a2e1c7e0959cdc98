/*
 * Serves the desktop client's requests for a file storage service: a session limit check, sign-in
 * and state changes, chunked upload with quota checks, folder creation, and chunked download with
 * folder listings. Each public handler reads its arguments from a Hash of request values and
 * writes a plain-text reply (a numeric code, a comma-separated record or key=value lines) straight
 * to HttpContext.Current.Response rather than returning it. Upload checks the first chunk, stores
 * each chunk through Current.SavePostedFile, and only when that reports code 0 inserts the TR_FILE
 * row, recomputes usage, copies permissions with Popem.Inherit and logs. Listings come from
 * GetTreeNodes and GetListItems, which build SQL whose visibility filters depend on the user's
 * Popem level. Each database step opens its own SqlProvider on Global.ConnectionString.
 */
using System;
using System.IO;
using System.Data;
using System.Web;
using System.Text;
using System.Data.SqlClient;

using SXCL;
using SXCL.IO;
using SXCL.Core;
using SXCL.Data;
using SXCL.Security;
using TeldeRen.Db.Manage;
using TeldeRen.Db.Resource;

namespace TeldeRen.Db
{
    /// <summary>
    /// Stateless set of static handlers; nothing is kept between calls except what is written to
    /// the database, the disk and the response.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// 客户端授权客户端连接数
        /// </summary>
        public static Result Clients()
        {
            // The limit comes from the "Users" value of the serial record; a user counts as
            // connected while its TU_USER row has State=1.
            int i = Serial.SerialId(Global.SerialId).GetInt("Users");
            using (SqlProvider m = new SqlProvider(Global.ConnectionString))
            {
                // Users whose Last is more than five minutes old are set offline first, so stale
                // sessions stop counting. For example, with Last at 10:00 and the clock at 10:06
                // the row drops to State=0 before the count.
                m.SqlQuery("Update TU_USER Set State=0 Where Last<DateAdd(minute, -5, GetDate())");
                // The comparison is strict: with a limit of 5 and 5 users at State=1 the result is
                // FAIL. With 4 it is SUCCESS.
                return m.DoScalar("TU_USER", "Count(*)", true, "State=1").ToInt() < i ? new Result(Result.SUCCESS, "正常") : new Result(Result.FAIL, "客户端同时连接数不能超过 " + i + " 个");
            }
        }

        /// <summary>
        /// 登录验证。返回用户验证结果
        /// 【返回-1时 用户不存在】
        /// 【返回-2时 密码错误】
        /// </summary>
        public static void SignIn(Hash querys)
        {
            // The reply is written rather than returned. "-1" means no user, "-2" means a wrong
            // password, and otherwise the reply is "UserId,Header".
            string name = querys.GetString("Username");
            string password = querys.GetString("Password");
            //userInfo
            Hash user = User.Detail(name, "");
            // A UserId of zero or less from User.Detail is taken as no match.
            if (user.GetInt("UserId") > 0)
            {
                // The stored value is passed through MD5.Decrypt and compared with the submitted
                // text using ordinal string equality, so letter case matters.
                if (password == MD5.Decrypt(user.GetString("Password")))
                {
                    using (SqlProvider m = new SqlProvider(Global.ConnectionString))
                    {
                        // Setting Last to now and State=1 puts this user inside the five-minute
                        // window that Clients counts.
                        m.SqlQuery("Update TU_USER Set Last=GetDate(),State=1 Where UserId=" + user.GetInt("UserId"));
                    }
                    // For user 12 the reply is "12," followed by the Header value, with no
                    // trailing newline.
                    HttpContext.Current.Response.Write(user.GetInt("UserId") + "," + user.GetString("Header"));
                }
                else
                {
                    HttpContext.Current.Response.Write("-2");
                }
            }
            else
            {
                HttpContext.Current.Response.Write("-1");
            }
        }

        /// <summary>
        /// 修改用户状态。更新用户状态时需要调用此方法
        /// 【返回0时执行失败】
        /// 【成功时返回新的状态值】
        /// </summary>
        public static void State(Hash querys)
        {
            // State is stored as given; no range check is made on the requested value.
            int userId = querys.GetInt("UserId");
            int userState = querys.GetInt("State");
            //updateUserInfo
            Hash user = User.Detail(userId);
            // An unknown user gets the same "0" reply as a failed update.
            if (user.GetInt("UserId") <= 0)
            {
                HttpContext.Current.Response.Write("0");
                return;
            }
            using (SqlProvider m = new SqlProvider(Global.ConnectionString))
            {
                // SqlQuery's result is treated as an affected-row count. The update also refreshes
                // Last, which keeps the user counted as connected. When the requested state is 0,
                // success and failure both reply "0".
                if (m.SqlQuery("Update TU_USER Set Last=GetDate(),State=" + userState + " Where UserId=" + user.GetInt("UserId")) > 0)
                {
                    HttpContext.Current.Response.Write(userState.ToString());
                }
                else
                {
                    HttpContext.Current.Response.Write("0");
                }
            }
        }

        #region Upload

        /// <summary>
        /// 上传文件
        /// </summary>
        public static void Upload(Hash querys)
        {
            // Size, Position and Block are passed unchanged to SavePostedFile as the total length,
            // this chunk's offset and its block length. Block is cast to int there.
            int userId = querys.GetInt("UserId");
            int storageId = querys.GetInt("StorageId");
            int folderId = querys.GetInt("FolderId");
            long fileLen = querys.GetLong("Size");
            long filePos = querys.GetLong("Position");
            long fileBlock = querys.GetLong("Block");
            HttpPostedFile file = HttpContext.Current.Request.Files["FileData"];
            // A missing or empty posted part ends the request with "7" before any lookups are
            // made.
            if (file == null || file.ContentLength <= 0)
            {
                HttpContext.Current.Response.Write("7");
                return;
            }
            Hash user = User.Detail(userId);
            Hash storage = Storage.Detail(storageId);
            Hash folder = Folder.Detail(folderId);
            int type = 0;
            bool flag = true;
            // FileId is supplied by the client and names the file on disk, so the same id must be
            // sent with every chunk of one upload.
            string fileId = querys.GetString("FileId");
            // IsFileNamePart rejects null and any character that is invalid in a file name, such
            // as the directory separators, before the id reaches a path.
            if (!IsFileNamePart(fileId))
            {
                HttpContext.Current.Response.Write("1");
                return;
            }
            // The extension comes from the client's file name, with dots removed and the result
            // upper-cased. "Report.pdf" gives "PDF", and a name without an extension gives "".
            string ext = Path.GetExtension(file.FileName).Replace(".", "").ToUpper();
            // Files are grouped on disk in a sub-directory named after the upper-case extension
            // inside the storage's Path. The file itself is named fileId plus the lower-case
            // extension, so id "a1" with "PDF" gives "a1.pdf" under "PDF".
            string pdir = Plus.GetPhysicalPath(storage.GetString("Path"), ext);
            string path = Plus.GetPhysicalPath(pdir, fileId + "." + ext.ToLower());
            string name = Path.GetFileName(file.FileName);
            #region prepare
            #region extension type
            // Each list is searched for the token "{EXT}" with braces, so "DOC" does not match
            // inside "{DOCX}". Lists are tried in the order image, sound, video, document,
            // software, and the first hit wins; anything else becomes type 6.
            if (Global.IMAGEEXTENSION.IndexOf("{" + ext + "}") >= 0)
            {
                type = 1;
            }
            else if (Global.SOUNDEXTENSION.IndexOf("{" + ext + "}") >= 0)
            {
                type = 2;
            }
            else if (Global.VIDEOEXTENSION.IndexOf("{" + ext + "}") >= 0)
            {
                type = 3;
            }
            else if (Global.DOCUMENTEXTENSION.IndexOf("{" + ext + "}") >= 0)
            {
                type = 4;
            }
            else if (Global.SOFTEXTENSION.IndexOf("{" + ext + "}") >= 0)
            {
                type = 5;
            }
            else
            {
                type = 6;
            }
            #endregion
            #region 1.count 2.extension 3.user 4.capacity
            // These checks run only while no ".tmp" companion exists for the target path, which is
            // the state before the first chunk. Later chunks of an unfinished upload skip the
            // count, extension, user and quota checks. UploadCancel deletes the same ".tmp" name.
            if (!System.IO.File.Exists(path + ".tmp"))
            {
                int maxFileCount = Serial.SerialId(Global.SerialId).GetInt("Files");
                // The count covers every TR_FILE row in all storages. Reaching the limit, not only
                // exceeding it, replies "12".
                if (FileCount() >= maxFileCount)
                {
                    HttpContext.Current.Response.Write("12");
                    flag = false;
                }
                else
                {
                    // An extension flagged as a warning and a failed registration both reply "4".
                    if (Extension.IsWarning(ext))
                    {
                        HttpContext.Current.Response.Write("4");
                        flag = false;
                    }
                    else
                    {
                        // The accepted extension is registered through Extension.Add for each
                        // first chunk, using a Hash built from a "key=value,..." string. Any code
                        // other than SUCCESS stops the upload.
                        if (Extension.Add(new Hash("VerityId=" + Current.VerityId() + ",Extension=" + ext + ",Name=" + ext + ",State=1")).Code != Result.SUCCESS)
                        {
                            HttpContext.Current.Response.Write("4");
                            flag = false;
                        }
                        else
                        {
                            // The user is checked after the extension registration, so an unknown
                            // user still goes through Extension.Add before getting "1".
                            if (user.GetInt("UserId") <= 0)
                            {
                                HttpContext.Current.Response.Write("1");
                                flag = false;
                            }
                            else
                            {
                                // The declared total Size, not the chunk size, is added to current
                                // usage. The storage limit is tested first ("13") and the user
                                // limit second ("14"). Example: Capacity 100, Used 90, Size 15
                                // gives 105 > 100, so the reply is "13".
                                if (fileLen + storage.GetLong("Used") > storage.GetLong("Capacity"))
                                {
                                    HttpContext.Current.Response.Write("13");
                                    flag = false;
                                }
                                else
                                {
                                    if (fileLen + user.GetLong("Used") > user.GetLong("Capacity"))
                                    {
                                        HttpContext.Current.Response.Write("14");
                                        flag = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            #endregion
            #region upload
            // When flag is false, an error code has already been written and nothing is saved.
            if (flag)
            {
                // Only code 0 leads to the database record. Code 1 also replies "0" but writes no
                // row, and any other code is echoed unchanged to the client.
                int retCode = Current.SavePostedFile(path, true, "FileData", fileLen, filePos, (int)fileBlock);
                if (retCode == 0)
                {
                    string sName = name;
                    int nIndex = 1;
                    // The display name is made unique among siblings in the same storage and
                    // parent, one query per attempt: "a.txt", then "a(1).txt", then "a(2).txt",
                    // and so on.
                    while (FileExists(storageId, folderId, sName))
                    {
                        sName = Path.GetFileNameWithoutExtension(name) + "(" + nIndex + ")" + Path.GetExtension(name);
                        nIndex++;
                    }
                    name = sName;
                    // FileName is stored relative to the storage Path, in the same EXT/fileId.ext
                    // layout as the disk path. Download joins it back onto the storage's Path.
                    string sFileName = ext.ToUpper() + "/" + fileId + "." + ext.ToLower();
                    Hash para = new Hash();
                    para["StorageId"] = storageId;
                    para["ParentId"] = folderId;
                    para["Name"] = name;
                    para["OwnerId"] = user.GetInt("UserId");
                    para["OwnerGradeId"] = user.GetInt("GradeId");
                    // Path records ancestry. A root item gets "storageId>" and a nested one
                    // appends "folderId/" to its parent's Path. Storage 4 at root gives "4>", and
                    // a child of folder 9 whose Path is "4>" gives "4>9/".
                    para["Path"] = (folderId <= 0 ? storageId.ToString() + ">" : folder.GetString("Path") + folderId + "/");
                    para["FileName"] = sFileName;
                    para["Extension"] = ext;
                    para["Type"] = type;
                    // The share level is copied from the containing folder, or from the storage at
                    // root.
                    para["Share"] = (folderId <= 0 ? storage.GetInt("Share") : folder.GetInt("Share"));
                    para["Treat"] = 0;
                    para["TreatRemark"] = "已保存";
                    para["Length"] = fileLen;
                    using (SqlProvider m = new SqlProvider(Global.ConnectionString))
                    {
                        if (m.DoInsert("TR_FILE", para) > 0)
                        {
                            // Usage is recomputed as a sum over all of the owner's and the
                            // storage's files rather than incremented, so repeated or concurrent
                            // inserts still leave Used matching TR_FILE.
                            m.SqlQuery("Update TU_USER Set Used=(Select Sum(Length) From TR_FILE Where OwnerId=TU_USER.UserId) Where UserId=" + user.GetInt("UserId"));
                            m.SqlQuery("Update TR_STORAGE Set Last=GetDate(),Used=(Select Sum(Length) From TR_FILE Where StorageId=TR_STORAGE.StorageId) Where StorageId=" + storageId);
                            m.SqlQuery("Update TR_FOLDER Set Last=GetDate() Where FolderId=" + folderId);
                            // The new id is taken as the highest FileId with this storage, parent
                            // and name. This relies on the name having just been made unique among
                            // siblings. Type 3 is the file resource type, matching GetListItems.
                            int newFileId = m.SqlScalar("Select Max(FileId) From TR_FILE Where StorageId=" + storageId + " And ParentId=" + folderId + " And Name=@Name", new SqlParameter[] { new SqlParameter("@Name", para.GetString("Name")) }).ToInt();
                            Resource.Popem.Inherit(storageId, folderId, newFileId, 3, para.GetString("Path"));
                            // Each key of the FileAttribute sub-hash is converted to an attribute
                            // id with ToInt, and its value is stored as one TR_FILE_ATTRIBUTE row.
                            Hash attrs = querys.GetSubHash("FileAttribute");
                            foreach (string key in attrs.Keys)
                            {
                                Hash attrPara = new Hash();
                                attrPara.Add("FileId", newFileId);
                                attrPara.Add("AttributeId", key.ToInt());
                                attrPara.Add("AttributeValue", attrs.GetString(key));
                                m.DoInsert("TR_FILE_ATTRIBUTE", attrPara);
                            }
                            // The name is HTML-encoded because the log text places it inside a
                            // label element.
                            Resource.Log.Append("上传新文件(<label>" + HttpUtility.HtmlEncode(name) + "</label>)", newFileId, 3, user.GetInt("UserId"), user.GetInt("UserId"), 2);
                            HttpContext.Current.Response.Write("0");
                        }
                        else
                        {
                            HttpContext.Current.Response.Write("1");
                        }
                    }
                }
                else if (retCode == 1)
                {
                    HttpContext.Current.Response.Write("0");
                }
                else
                {
                    HttpContext.Current.Response.Write(retCode);
                }
            }
            #endregion
        }

        /// <summary>
        /// 是否为单个文件名片段
        /// </summary>
        private static bool IsFileNamePart(string value)
        {
            // Null fails, while an empty string passes because it contains no invalid characters.
            return value != null && value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// 上传时文件的数量
        /// </summary>
        private static int FileCount()
        {
            using (SqlProvider m = new SqlProvider(Global.ConnectionString))
            {
                // Counts files in every storage and for every user; this is the global figure
                // compared with the serial "Files" limit.
                return m.DoScalar("TR_FILE", "Count(*)", true, "FileId>0").ToInt();
            }
        }

        /// <summary>
        /// 指定文件是否存在
        /// </summary>
        private static bool FileExists(int storageId, int folderId, string name)
        {
            using (SqlProvider m = new SqlProvider(Global.ConnectionString))
            {
                // The name is passed through Base.SqlFilter before it is embedded between quotes,
                // unlike the numeric ids.
                return m.DoScalar("TR_FILE", "Count(*)", true, "StorageId=" + storageId, "ParentId=" + folderId, "Name='" + Base.SqlFilter(name) + "'").ToInt() > 0;
            }
        }

        /// <summary>
        /// 上传查询
        /// </summary>
        public static void UploadQuery(Hash querys)
        {
            int storageId = querys.GetInt("StorageId");
            int folderId = querys.GetInt("FolderId");
            int userId = querys.GetInt("UserId");
            bool isFolder = querys.GetInt("IsFolder") == 1;
            // isFolder selects whether GetTreeNodes checks the [Create] or the [Upload] grant
            // column.
            Table tree = GetTreeNodes(storageId, folderId, userId, isFolder);
            // nodePath belongs to the requested node, so every output line carries the same value.
            string nodePath = Resource.Resource.NodePath(storageId, folderId, "{2}");
            int i = 0;
            while (i < tree.Count)
            {
                // At the top level (both ids zero or less), storages with IsDefault > 0 are left
                // out. Inside a storage or a folder every row is written.
                if (storageId > 0 || folderId > 0 || tree[i].GetInt("IsDefault") <= 0)
                {
                    // Each row becomes one "\n"-terminated line of seven comma-separated fields in
                    // the order ResourceId, Name, StorageId, FolderId, nodePath, Childs,
                    // IsDefault.
                    HttpContext.Current.Response.Write(tree[i].GetString("ResourceId") + "," + tree[i].GetString("Name") + "," + tree[i].GetString("StorageId") + "," + tree[i].GetString("FolderId") + "," + nodePath + "," + tree[i].GetString("Childs") + "," + tree[i].GetString("IsDefault") + "\n");
                }
                i++;
            }
        }

        /// <summary>
        /// 创建子文件夹
        /// </summary>
        public static void UploadCreate(Hash querys)
        {
            int storageId = querys.GetInt("StorageId");
            int folderId = querys.GetInt("FolderId");
            int userId = querys.GetInt("UserId");
            string folderName = querys.GetString("Name");
            // Only the last path segment is kept, so "a\b" becomes "b". A null or empty name
            // throws from the DirectoryInfo constructor.
            folderName = new DirectoryInfo(folderName).Name;
            using (SqlProvider m = new SqlProvider(Global.ConnectionString))
            {
                // The sibling lookup uses a parameter for the name. If a match is found, the reply
                // is "id,message" and no row is inserted.
                int existingId = m.SqlScalar("Select FolderId From TR_FOLDER Where StorageId=" + storageId + " And ParentId=" + folderId + " And Name=@Name", new SqlParameter[] { new SqlParameter("@Name", folderName) }).ToInt();
                if (existingId > 0)
                {
                    HttpContext.Current.Response.Write(existingId + ",同名文件夹已经存在");
                    return;
                }
                Hash user = User.Detail(userId);
                Hash parent = (folderId <= 0 ? Storage.Detail(storageId) : Folder.Detail(folderId));//用于获取父级文件夹(可继承属性,即共享级别)
                Hash para = new Hash();
                para["StorageId"] = storageId;
                para["ParentId"] = folderId;
                para["Name"] = folderName;
                para["Remark"] = querys.GetString("Remark");
                para["OwnerId"] = user.GetInt("UserId");
                para["OwnerGradeId"] = user.GetInt("GradeId");
                para["Share"] = parent.GetInt("Share");
                // The Path is built with the same ancestry rule as in Upload, using the parent's
                // Path when nested.
                para["Path"] = (folderId <= 0 ? storageId.ToString() + ">" : parent.GetString("Path") + folderId + "/");
                if (m.DoInsert("TR_FOLDER", para) > 0)
                {
                    m.SqlQuery("Update TR_STORAGE Set Last=GetDate() Where StorageId=" + storageId);
                    m.SqlQuery("Update TR_FOLDER Set Last=GetDate() Where FolderId=" + folderId);
                    // The new id is found the same way as in Upload, relying on the name being
                    // unique under this parent. Type 2 is the folder resource type.
                    int maxId = m.SqlScalar("Select Max(FolderId) From TR_FOLDER Where StorageId=" + storageId + " And ParentId=" + folderId + " And Name=@Name", new SqlParameter[] { new SqlParameter("@Name", folderName) }).ToInt();
                    Resource.Popem.Inherit(storageId, folderId, maxId, 2, para.GetString("Path"));
                    Resource.Log.Append("创建新文件夹(<label>" + HttpUtility.HtmlEncode(folderName) + "</label>)", maxId, 2, user.GetInt("UserId"), user.GetInt("UserId"), 1);
                    // A new folder replies with the bare id and no comma. Both "exists" and
                    // "failed" replies contain a comma, and failure starts with "0".
                    HttpContext.Current.Response.Write(maxId.ToString());
                }
                else
                {
                    HttpContext.Current.Response.Write("0,新建文件夹失败");
                }
            }
        }

        /// <summary>
        /// 上传取消
        /// </summary>
        public static void UploadCancel(Hash querys)
        {
            int storageId = querys.GetInt("StorageId");
            Hash storage = Storage.Detail(storageId);
            if (storage.GetInt("StorageId") <= 0)
            {
                HttpContext.Current.Response.Write("1");//存储ID错误
            }
            else
            {
                string fileId = querys.GetString("FileId");
                // The extension is normalised the same way as in Upload, so "a1" with ".PDF" or
                // "pdf" maps to the same "a1.pdf.tmp".
                string ext = querys.GetString("Extension").Replace(".", "").ToUpper();
                // Both parts are checked for invalid file-name characters because both are client
                // text placed into the path.
                if (!IsFileNamePart(fileId) || !IsFileNamePart(ext))
                {
                    HttpContext.Current.Response.Write("1");
                    return;
                }
                string pdir = Plus.GetPhysicalPath(storage.GetString("Path"), ext);
                // Only the ".tmp" partial file is targeted; a completed upload's file is left
                // alone.
                string path = Plus.GetPhysicalPath(pdir, fileId + "." + ext.ToLower() + ".tmp");
                Plus.FileDelete(path);
                // "0" is written after the delete call without checking its outcome.
                HttpContext.Current.Response.Write("0");
            }
        }

        #endregion

        #region Download

        /// <summary>
        /// 下载文件
        /// </summary>
        public static void Download(Hash querys)
        {
            int fileId = querys.GetInt("FileId");
            int block = querys.GetInt("Block");
            int position = querys.GetInt("Position");
            Hash file = Resource.File.Detail(fileId);
            Hash user = User.Detail(querys.GetInt("UserId"));
            // Either a missing file or no "Download" grant for this user, grade and Popem level
            // gives the same zero-length "0" reply.
            if (file.GetInt("FileId") <= 0 || !Resource.Popem.Exists(file.GetInt("FileId"), 3, user.GetInt("UserId"), user.GetInt("GradeId"), user.GetInt("Popem"), "Download"))
            {
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Response.AddHeader("Content-Length", "0");
                HttpContext.Current.Response.Write("0");
                // Response.End stops the rest of the request, so the return statement is only
                // reached if End returns normally.
                HttpContext.Current.Response.End();
                return;
            }
            Hash storage = Storage.Detail(file.GetInt("StorageId"));
            // An extension is appended only when the stored name has no dot. "report" with "PDF"
            // becomes "report.PDF", while "a.b" stays unchanged.
            string name = file.GetString("Name").IndexOf(".") >= 0 ? file.GetString("Name") : file.GetString("Name") + "." + file.GetString("Extension");
            string path = Plus.GetPhysicalPath(storage.GetString("Path"), file.GetString("FileName"));
            using (Stream istream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Asking at or beyond the end gives the same "0" reply as a denial. The client
                // ends its loop there.
                if (position >= istream.Length)
                {
                    istream.Close();
                    HttpContext.Current.Response.Clear();
                    HttpContext.Current.Response.AddHeader("Content-Length", "0");
                    HttpContext.Current.Response.Write("0");
                    HttpContext.Current.Response.End();
                    return;
                }
                // The last chunk is clamped to the bytes that remain. Length 1000, Position 900
                // and Block 256 give block = 100. A negative Block throws when the buffer is
                // allocated.
                if (position + block > istream.Length)
                {
                    block = (int)(istream.Length - position);
                }
                istream.Position = position;
                byte[] data = new byte[block];
                int readed = istream.Read(data, 0, block);
                HttpContext.Current.Response.Clear();
                // Content-Length is set from block, after clamping.
                HttpContext.Current.Response.AddHeader("Content-Length", block.ToString());
                HttpContext.Current.Response.ContentType = "application/octet-stream";
                HttpContext.Current.Response.AddHeader("Content-Disposition", "attachment; filename=" + name);
                HttpContext.Current.Response.OutputStream.Write(data, 0, data.Length);
                HttpContext.Current.Response.Flush();
                istream.Close();
                HttpContext.Current.Response.End();
            }
        }

        /// <summary>
        /// 下载文件夹
        /// </summary>
        public static void DownloadFolder(Hash querys)
        {
            // ResourceId must name a folder; a storage id is looked up as a folder and usually
            // yields "0".
            int id = querys.GetInt("ResourceId");
            int userId = querys.GetInt("UserId");
            Hash folder = Resource.Folder.Detail(id);
            if (folder.GetInt("FolderId") <= 0)
            {
                HttpContext.Current.Response.Write("0");
                return;
            }
            // Only direct children (folders and files) that the user can see are returned. Deeper
            // levels require further calls.
            Table list = GetListItems(folder.GetInt("StorageId"), folder.GetInt("FolderId"), userId);
            string folderPath = Resource.Resource.NodePath(folder.GetInt("StorageId"), folder.GetInt("FolderId"), "{2}");
            for (int i = 0; i < list.Count; i++)
            {
                // Visible rows without a download grant have CanDownload 0 and are skipped here.
                if (list[i].GetInt("CanDownload") > 0)
                {
                    string name = list[i].GetString("Name");
                    // Folders (type 2) keep their names. A file without a dot gets ".Extension"
                    // appended, so "notes" with "TXT" becomes "notes.TXT".
                    name = (name.IndexOf(".") < 0 && list[i].GetInt("ResourceType") != 2 ? name + "." + list[i].GetString("Extension") : name);
                    // One "\n"-terminated line per item: I=id, T=type, N=name, S=length (0 for
                    // folders), P=the listed folder's path.
                    HttpContext.Current.Response.Write("I=" + list[i].GetString("ResourceId") + ",T=" + list[i].GetString("ResourceType") + ",N=" + name + ",S=" + list[i].GetString("Length") + ",P=" + folderPath + "\n");
                }
            }
        }

        /// <summary>
        /// 下载文件返回对象属性
        /// </summary>
        public static void DownloadFile(Hash querys)
        {
            int id = querys.GetInt("FileId");
            int typeId = querys.GetInt("TypeId");
            int userId = querys.GetInt("UserId");
            // TypeId 2 means a folder; any other value is treated as a file id.
            if (typeId == 2)
            {
                Hash folder = Resource.Folder.Detail(id);
                if (folder.GetInt("FolderId") <= 0)
                {
                    HttpContext.Current.Response.Write("N=,S=,P=");
                    return;
                }
                // P is the path of the parent, not of the item itself. Folders report an empty
                // size.
                string path = Resource.Resource.NodePath(folder.GetInt("StorageId"), folder.GetInt("ParentId"), "{2}");
                HttpContext.Current.Response.Write("N=" + folder.GetString("Name") + ",S=,P=" + path);
            }
            else
            {
                Hash file = Resource.File.Detail(id);
                if (file.GetInt("FileId") <= 0)
                {
                    HttpContext.Current.Response.Write("N=,S=,P=");
                    return;
                }
                string path = Resource.Resource.NodePath(file.GetInt("StorageId"), file.GetInt("ParentId"), "{2}");
                using (SqlProvider m = new SqlProvider(Global.ConnectionString))
                {
                    // The download counter and the log entry are written on every call, before the
                    // reply.
                    m.SqlQuery("Update TR_FILE Set Download=Download+1 Where FileId=" + file.GetInt("FileId"));
                }
                Resource.Log.Append("下载文件(" + HttpUtility.HtmlEncode(file.GetString("Name")) + ")", file.GetInt("FileId"), 3, file.GetInt("OwnerId"), userId, 9);
                // The name gets the same extension rule as in Download, so the client saves under
                // the name the server streams.
                HttpContext.Current.Response.Write("N=" + (file.GetString("Name").IndexOf(".") >= 0 ? file.GetString("Name") : file.GetString("Name") + "." + file.GetString("Extension")) + ",S=" + file.GetString("Length") + ",P=" + path);
            }
        }

        #endregion

        /// <summary>
        /// 获取上传与下载至客户端的节点树
        /// </summary>
        private static Table GetTreeNodes(int storageId, int folderId, int userId, bool isFolder)
        {
            using (SqlProvider m = new SqlProvider(Global.ConnectionString))
            {
                #region popem
                Hash user = User.Detail(userId);
                // Popem level: no user id gives 0. A stored level of zero or less gives 1, and
                // otherwise the stored value is used. Levels 3 and 4 share one branch, and
                // anything else outside 1 to 4 falls to default.
                int popem = (userId <= 0 ? 0 : (user.GetInt("Popem") <= 0 ? 1 : user.GetInt("Popem")));
                int currentGradeId = user.GetInt("GradeId");
                StringBuilder sbSql = new StringBuilder();
                // SubRange is used only for level 2; its Min and Max bound OwnerGradeId as a
                // half-open range [Min, Max) that excludes grade 0.
                Hash subRange = Grade.SubRange(currentGradeId);
                // A TR_POPEM grade grant (OwnerType=1) matches the user's grade, OwnerId 0, or any
                // id in [Min, Max) that is a multiple of Basic. With Min 100, Max 300 and Basic
                // 100, ids 100 and 200 match and 150 does not.
                Hash upRange = Grade.UpRange(currentGradeId);
                #endregion
                // A storage id of zero or less lists storages and ignores folderId; otherwise the
                // list is the children of folderId, where 0 means the storage root.
                if (storageId <= 0)
                {
                    #region StorageList
                    switch (popem)
                    {
                        case 3:
                        case 4:
                            #region auditor
                            // Levels 3 and 4 see everything they own plus every item whose Share
                            // is not 2. Childs counts root folders under the same rule.
                            sbSql.AppendLine(" Select Top 100 StorageId As ResourceId,1 As ResourceType,1 As ResourceIcon,Name,'' As IconUrl,'' As SortName,'' As Path,0 As Padding, StorageId,0 As FolderId,Share,IsDefault, ");
                            sbSql.AppendLine("    1 As [Manage], ");
                            sbSql.AppendLine("    (Select Count(*) From TR_FOLDER F Where F.StorageId=TR_STORAGE.StorageId And F.ParentId=0 And (F.OwnerId=" + userId + " Or F.Share<>2 )) As Childs ");
                            sbSql.AppendLine(" From TR_STORAGE ");
                            sbSql.AppendLine(" Where (OwnerId=" + userId + " Or Share<>2) ");
                            sbSql.AppendLine(" Order By IsDefault Desc,Name Asc");
                            #endregion
                            break;
                        case 2:
                            #region editor
                            // Level 2 adds items of subordinate grades with Share=1, plus Share=1
                            // items with a matching user, public or grade grant whose Create or
                            // Upload column is positive.
                            sbSql.AppendLine(" Select Top 100 StorageId As ResourceId,1 As ResourceType,1 As ResourceIcon,Name,'' As IconUrl,'' As SortName,'' As Path,0 As Padding,StorageId,0 As FolderId,Share,IsDefault, ");
                            sbSql.AppendLine("    1 As [Manage], ");
                            sbSql.AppendLine("    (Select Count(*) From TR_FOLDER F Where F.StorageId=TR_STORAGE.StorageId And F.ParentId=0 And ");
                            sbSql.AppendLine("        (F.OwnerId=" + userId + " Or ");
                            sbSql.AppendLine("        (F.Share=1 And ( ");
                            sbSql.AppendLine("            (F.OwnerGradeId>=" + subRange.GetInt("Min") + " And F.OwnerGradeId<" + subRange.GetInt("Max") + " And F.OwnerGradeId>0) Or ");
                            sbSql.AppendLine("            Exists(Select * From TR_POPEM Where ResourceId=F.FolderId And ResourceType=2 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + currentGradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And " + (isFolder ? "[Create]" : "[Upload]") + ">0 ) ");
                            sbSql.AppendLine("        )))) As Childs ");
                            sbSql.AppendLine(" From TR_STORAGE ");
                            sbSql.AppendLine(" Where (OwnerId=" + userId + " Or ");
                            sbSql.AppendLine("       (Share=1 And ( ");
                            sbSql.AppendLine("           (OwnerGradeId>=" + subRange.GetInt("Min") + " And OwnerGradeId<" + subRange.GetInt("Max") + " And OwnerGradeId>0) Or ");
                            sbSql.AppendLine("           Exists(Select * From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + currentGradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And " + (isFolder ? "[Create]" : "[Upload]") + ">0 ) ) ) )");
                            sbSql.AppendLine(" Order By IsDefault Desc,Name Asc");
                            #endregion
                            break;
                        case 1:
                            #region editor
                            // Level 1 is like level 2 but without the subordinate-grade clause, so
                            // shared items also need an explicit grant.
                            sbSql.AppendLine(" Select Top 100 StorageId As ResourceId,1 As ResourceType,1 As ResourceIcon,Name,'' As IconUrl,'' As SortName,'' As Path,0 As Padding,StorageId,0 As FolderId,Share,IsDefault, ");
                            sbSql.AppendLine("    1 As [Manage], ");
                            sbSql.AppendLine("    (Select Count(*) From TR_FOLDER F Where F.StorageId=TR_STORAGE.StorageId And F.ParentId=0 And (");
                            sbSql.AppendLine("        F.OwnerId=" + userId + " Or ");
                            sbSql.AppendLine("        (F.Share=1 And Exists(Select * From TR_POPEM Where ResourceId=F.FolderId And ResourceType=2 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + currentGradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And " + (isFolder ? "[Create]" : "[Upload]") + ">0 ) ) ");
                            sbSql.AppendLine("    )) As Childs ");
                            sbSql.AppendLine(" From TR_STORAGE ");
                            sbSql.AppendLine(" Where (OwnerId=" + userId + " Or ");
                            sbSql.AppendLine("       (Share=1 And ");
                            sbSql.AppendLine("            Exists(Select * From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ( (OwnerId=" + currentGradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And " + (isFolder ? "[Create]" : "[Upload]") + ">0 ) ) )");
                            sbSql.AppendLine(" Order By IsDefault Desc,Name Asc");
                            #endregion
                            break;
                        default:
                            #region none
                            // Without a user, only Share=1 items with a public grant (OwnerId 0,
                            // OwnerType 2) and a positive Create or Upload column are listed.
                            sbSql.AppendLine(" Select Top 100 StorageId As ResourceId,1 As ResourceType,1 As ResourceIcon,Name,'' As IconUrl,'' As SortName,'' As Path,0 As Padding,StorageId,0 As FolderId,Share,IsDefault, 1 As [Manage], ");
                            sbSql.AppendLine("    (Select Count(*) From TR_FOLDER F Where F.StorageId=TR_STORAGE.StorageId And F.ParentId=0 And (F.Share=1 And Exists(Select * From TR_POPEM Where ResourceId=F.FolderId And ResourceType=2 And OwnerId=0 And OwnerType=2 And " + (isFolder ? "[Create]" : "[Upload]") + ">0) ) ) As Childs ");
                            sbSql.AppendLine(" From TR_STORAGE ");
                            sbSql.AppendLine(" Where (Share=1 And Exists(Select * From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And OwnerId=0 And OwnerType=2 And " + (isFolder ? "[Create]" : "[Upload]") + ">0) )");
                            sbSql.AppendLine(" Order By IsDefault Desc,Name Asc");
                            #endregion
                            break;
                    }
                    #endregion
                }
                else
                {
                    #region FolderList
                    switch (popem)
                    {
                        case 3:
                        case 4:
                            #region auditor
                            // Padding is one '0' for each '/' in Path plus two. Path "4>9/" has
                            // length 4 and length 3 once "/" is removed, so 1 + 2 = 3 gives "000".
                            sbSql.AppendLine(" Select Top 100 FolderId As ResourceId,2 As ResourceType,2 As ResourceIcon,Name,'' As IconUrl,'' As SortName,Path,REPLICATE('0',(Len(Path)+2-Len(Replace(Path,'/','')))) As Padding,StorageId,FolderId,Share,0 As IsDefault, ");
                            sbSql.AppendLine("    1 As [Manage], ");
                            sbSql.AppendLine("    (Select Count(*) From TR_FOLDER F Where F.StorageId=TR_FOLDER.StorageId And F.ParentId=TR_FOLDER.FolderId And (F.OwnerId=" + userId + " Or F.Share<>2 )) As Childs ");
                            sbSql.AppendLine(" From TR_FOLDER ");
                            sbSql.AppendLine(" Where (StorageId=" + storageId + " And ParentId=" + folderId + " And (OwnerId=" + userId + " Or Share<>2)) ");
                            sbSql.AppendLine(" Order By Name Asc");
                            #endregion
                            break;
                        case 2:
                            #region editor
                            sbSql.AppendLine(" Select Top 100 FolderId As ResourceId,2 As ResourceType,2 As ResourceIcon,Name,'' As IconUrl,'' As SortName,Path,REPLICATE('0',(Len(Path)+2-Len(Replace(Path,'/','')))) As Padding,StorageId,FolderId,Share,0 As IsDefault, ");
                            sbSql.AppendLine("    1 As [Manage], ");
                            sbSql.AppendLine("    (Select Count(*) From TR_FOLDER F Where F.StorageId=TR_FOLDER.StorageId And F.ParentId=TR_FOLDER.FolderId And ");
                            sbSql.AppendLine("        (F.OwnerId=" + userId + " Or ");
                            sbSql.AppendLine("        (F.Share=1 And ( ");
                            sbSql.AppendLine("            (F.OwnerGradeId>=" + subRange.GetInt("Min") + " And F.OwnerGradeId<" + subRange.GetInt("Max") + " And F.OwnerGradeId>0) Or ");
                            sbSql.AppendLine("            Exists(Select * From TR_POPEM Where ResourceId=F.FolderId And ResourceType=2 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + currentGradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And " + (isFolder ? "[Create]" : "[Upload]") + ">0 ) ");
                            sbSql.AppendLine("        )))) As Childs ");
                            sbSql.AppendLine(" From TR_FOLDER ");
                            sbSql.AppendLine(" Where ( StorageId=" + storageId + " And ParentId=" + folderId + " And ");
                            sbSql.AppendLine("    (OwnerId=" + userId + " Or ");
                            sbSql.AppendLine("       (Share=1 And ( ");
                            sbSql.AppendLine("           (OwnerGradeId>=" + subRange.GetInt("Min") + " And OwnerGradeId<" + subRange.GetInt("Max") + " And OwnerGradeId>0) Or ");
                            sbSql.AppendLine("           Exists(Select * From TR_POPEM Where ResourceId=TR_FOLDER.FolderId And ResourceType=2 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + currentGradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And " + (isFolder ? "[Create]" : "[Upload]") + ">0 ) ) ) ) )");
                            sbSql.AppendLine(" Order By Name Asc");
                            #endregion
                            break;
                        case 1:
                            #region editor
                            sbSql.AppendLine(" Select Top 100 FolderId As ResourceId,2 As ResourceType,2 As ResourceIcon,Name,'' As IconUrl,'' As SortName,Path,REPLICATE('0',(Len(Path)+2-Len(Replace(Path,'/','')))) As Padding,StorageId,FolderId,Share,0 As IsDefault, ");
                            sbSql.AppendLine("    1 As [Manage], ");
                            sbSql.AppendLine("    (Select Count(*) From TR_FOLDER F Where F.StorageId=TR_FOLDER.StorageId And F.ParentId=TR_FOLDER.FolderId And (");
                            sbSql.AppendLine("        F.OwnerId=" + userId + " Or ");
                            sbSql.AppendLine("        (F.Share=1 And Exists(Select * From TR_POPEM Where ResourceId=F.FolderId And ResourceType=2 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + currentGradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And " + (isFolder ? "[Create]" : "[Upload]") + ">0 ) ) ");
                            sbSql.AppendLine("    )) As Childs ");
                            sbSql.AppendLine(" From TR_FOLDER ");
                            sbSql.AppendLine(" Where (StorageId=" + storageId + " And ParentId=" + folderId + " And ");
                            sbSql.AppendLine("    (OwnerId=" + userId + " Or ");
                            sbSql.AppendLine("        (Share=1 And ");
                            sbSql.AppendLine("            Exists(Select * From TR_POPEM Where ResourceId=TR_FOLDER.FolderId And ResourceType=2 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ( (OwnerId=" + currentGradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And " + (isFolder ? "[Create]" : "[Upload]") + ">0 ) ) ) )");
                            sbSql.AppendLine(" Order By Name Asc");
                            #endregion
                            break;
                        default:
                            #region none
                            sbSql.AppendLine(" Select Top 100 FolderId As ResourceId,2 As ResourceType,2 As ResourceIcon,Name,'' As IconUrl,'' As SortName,Path,REPLICATE('0',(Len(Path)+2-Len(Replace(Path,'/','')))) As Padding,StorageId,FolderId,Share,0 As IsDefault, 1 As [Manage], ");
                            sbSql.AppendLine("    (Select Count(*) From TR_FOLDER F Where F.StorageId=TR_FOLDER.StorageId And F.ParentId=TR_FOLDER.FolderId And (F.Share=1 And Exists(Select * From TR_POPEM Where ResourceId=F.FolderId And ResourceType=2 And OwnerId=0 And OwnerType=2 And " + (isFolder ? "[Create]" : "[Upload]") + ">0) ) ) As Childs ");
                            sbSql.AppendLine(" From TR_FOLDER ");
                            sbSql.AppendLine(" Where (StorageId=" + storageId + " And ParentId=" + folderId + " And ");
                            sbSql.AppendLine("    (Share=1 And Exists(Select * From TR_POPEM Where ResourceId=TR_FOLDER.FolderId And ResourceType=2 And OwnerId=0 And OwnerType=2 And " + (isFolder ? "[Create]" : "[Upload]") + ">0 ) ) )");
                            sbSql.AppendLine(" Order By Name Asc");
                            #endregion
                            break;
                    }
                    #endregion
                }
                // Every branch uses Top 100, so at most 100 nodes come back per level.
                return m.SqlSelect(sbSql.ToString());
            }
        }

        /// <summary>
        /// 获取下载至客户端的文件或文件夹
        /// </summary>
        private static Table GetListItems(int storageId, int folderId, int userId)
        {
            Hash user = User.Detail(userId);
            using (SqlProvider m = new SqlProvider(Global.ConnectionString))
            {
                // The level is derived as in GetTreeNodes, so both listings agree on what a user
                // may see.
                int popem = (userId <= 0 ? 0 : (user.GetInt("Popem") <= 0 ? 1 : user.GetInt("Popem")));
                #region popem
                int currentGradeId = user.GetInt("GradeId");
                Hash subRange = Grade.SubRange(currentGradeId);
                Hash upRange = Grade.UpRange(currentGradeId);
                #endregion
                StringBuilder sbSql = new StringBuilder();
                StringBuilder sbGroup = new StringBuilder();
                #region group
                // Folders and files under one parent are merged into alias A with shared columns.
                // Folders are given type 2, Length 0 and an empty Extension, and files type 3, so
                // every branch can filter on A's columns.
                sbGroup.AppendLine(" (Select FolderId As ResourceId,2 As ResourceType,");
                sbGroup.AppendLine("    StorageId,ParentId,OwnerId,OwnerGradeId,");
                sbGroup.AppendLine("    Name,Remark,Path,Thumb,0 As Length,'' As Extension,0 As Type,Share ");
                sbGroup.AppendLine(" From TR_FOLDER Where StorageId=" + storageId + " And ParentId=" + folderId + " ");
                sbGroup.AppendLine(" UNION ");
                sbGroup.AppendLine(" Select FileId As ResourceId,3 As ResourceType,");
                sbGroup.AppendLine("    StorageId,ParentId,OwnerId,OwnerGradeId,");
                sbGroup.AppendLine("    Name,Remark,Path,Thumb,Length,Extension,Type,Share ");
                sbGroup.AppendLine(" From TR_FILE Where StorageId=" + storageId + " And ParentId=" + folderId + " ");
                sbGroup.AppendLine(" ) A ");
                #endregion
                #region item
                switch (popem)
                {
                    case 3:
                    case 4:
                        #region auditor
                        // Levels 3 and 4 may download everything they can list.
                        sbSql.AppendLine(" Select A.*,1 As CanDownload ");
                        sbSql.AppendLine(" From ");
                        sbSql.AppendLine(sbGroup.ToString());
                        sbSql.AppendLine(" Where (OwnerId=" + userId + " Or Share<>2) ");
                        sbSql.AppendLine(" Order By ResourceId Asc");
                        #endregion
                        break;
                    case 2:
                        #region editor
                        // CanDownload is 1 for the owner and for non-private items of subordinate
                        // grades. Otherwise it is the number of matching grants with Download > 0,
                        // which can exceed 1, so callers test > 0.
                        sbSql.AppendLine(" Select A.*, ");
                        sbSql.AppendLine("    (Case ");
                        sbSql.AppendLine("        When (A.OwnerId=" + userId + ") Then 1 ");
                        sbSql.AppendLine("        When (A.OwnerGradeId>=" + subRange.GetInt("Min") + " And A.OwnerGradeId<" + subRange.GetInt("Max") + " And A.OwnerGradeId>0 And A.Share<>2) Then 1 ");
                        sbSql.AppendLine("        Else (Select Count(*) From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + currentGradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And Download>0) ");
                        sbSql.AppendLine("    End) As CanDownload ");
                        sbSql.AppendLine(" From ");
                        sbSql.AppendLine(sbGroup.ToString());
                        // Visibility needs any matching grant, not one with Download > 0, so
                        // listed rows can still have CanDownload 0.
                        sbSql.AppendLine(" Where (A.OwnerId=" + userId + " Or ");
                        sbSql.AppendLine("       (A.Share=1 And ( ");
                        sbSql.AppendLine("           (A.OwnerGradeId>=" + subRange.GetInt("Min") + " And A.OwnerGradeId<" + subRange.GetInt("Max") + " And A.OwnerGradeId>0) Or ");
                        sbSql.AppendLine("           Exists(Select * From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + currentGradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ) ) )");
                        sbSql.AppendLine(" Order By ResourceId Asc");
                        #endregion
                        break;
                    case 1:
                        #region editor
                        // Level 1 uses the same rule without the subordinate-grade case.
                        sbSql.AppendLine(" Select A.*, ");
                        sbSql.AppendLine("    (Case ");
                        sbSql.AppendLine("        When (A.OwnerId=" + userId + ") Then 1 ");
                        sbSql.AppendLine("        Else (Select Count(*) From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + currentGradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And Download>0) ");
                        sbSql.AppendLine("    End) As CanDownload ");
                        sbSql.AppendLine(" From ");
                        sbSql.AppendLine(sbGroup.ToString());
                        sbSql.AppendLine(" Where (A.OwnerId=" + userId + " Or ");
                        sbSql.AppendLine("       (A.Share=1 And ");
                        sbSql.AppendLine("            Exists(Select * From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ( (OwnerId=" + currentGradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ) )");
                        sbSql.AppendLine(" Order By ResourceId Asc");
                        #endregion
                        break;
                    default:
                        #region none
                        sbSql.AppendLine(" Select A.*, ");
                        // Without a user, only public grants count. An item is visible with any
                        // public grant but downloadable only when that grant has Download > 0.
                        sbSql.AppendLine("    (Select Count(*) From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And OwnerId=0 And OwnerType=2 And Download>0) As CanDownload ");
                        sbSql.AppendLine(" From ");
                        sbSql.AppendLine(sbGroup.ToString());
                        sbSql.AppendLine(" Where (A.Share=1 And Exists(Select * From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And OwnerId=0 And OwnerType=2 ) )");
                        sbSql.AppendLine(" Order By ResourceId Asc");
                        #endregion
                        break;
                }
                #endregion
                // Rows are ordered by ResourceId alone, so folders and files with nearby ids
                // interleave.
                return m.SqlSelect(sbSql.ToString());
            }
        }
    }
}
