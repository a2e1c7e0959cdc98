/*
 * Manages the file extensions listed in TS_EXTENSION. State 2 marks a type as blocked (set by
 * Warning and tested by IsWarning), and State 1, set by Reset and used by Add as its default,
 * lifts that. Add normalizes each submitted extension. It updates the State of extensions already
 * listed and inserts the rest, each with a Type picked from the global extension lists and with
 * icon and thumbnail images under Data/Extension. Edit replaces those images from uploaded files
 * and renames the type, and Delete removes both the row and its image files. Changing methods
 * first check the request's VerityId and return a Result of SUCCESS or FAIL.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SXCL;
using SXCL.Core;
using SXCL.Data;
using SXCL.IO;

namespace TeldeRen.Db.Manage {

    // 文件类型数据库操作类
    public class Extension {

        // 判断文件类型是否存在
        public static bool Exists(string extension) {
            using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {
                // Matches on the stored extension text after Base.SqlFilter; Add passes the
                // upper-case, dot-free form it stores.
                return Base.ToInt(database.DoScalar("TS_EXTENSION", "Count(*)", true, new string[] { "Extension='" + Base.SqlFilter(extension) + "'" })) > 0;
            }
        }


        // 判断文件类型是否危险
        public static bool IsWarning(string extension) {
            using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {
                // True only when the extension is listed and its State is 2, so an unlisted
                // extension yields false.
                return Base.ToInt(database.DoScalar("TS_EXTENSION", "Count(*)", true, new string[] { "Extension='" + Base.SqlFilter(extension) + "'", "State=2" })) > 0;
            }
        }


        // 获取文件类型信息
        public static Hash Detail(int id) {

            // TypeName comes from TS_DICTIONARY entries under the FileType prefix, keyed by the
            // row's Type set in Add.
            using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {

                // 操作数据库
                return database.DoReader("TS_EXTENSION", "*, (Select Value From TS_DICTIONARY Where Id=TS_EXTENSION.Type And Prefix='FileType') As TypeName", true, new string[] { "ExtensionId=" + id });

            }

        }


        // 获取全部文件类型
        public static SXCL.Core.Table All() {

            // 操作数据库
            using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {

                // Files counts TR_FILE rows carrying the same extension text; rows are sorted
                // alphabetically by extension rather than by id.
                return database.SqlSelect("Select *, (Select Value From TS_DICTIONARY Where Id=TS_EXTENSION.Type And Prefix='FileType') As TypeName,(Select Count(*) From TR_FILE Where Extension=TS_EXTENSION.Extension) As Files From TS_EXTENSION Order By Extension Asc", null);

            }

        }


        // 添加新的扩展类型
        public static Result Add(Hash querys) {

                // 判断提交数据完整性
                if (Current.VerityId(querys.GetString("VerityId"), 60)) {

                    // sum counts extensions that were updated or inserted; one success is enough
                    // for a success result.
                    int sum = 0;

                    // The field may hold several extensions, which Base.ToStrings turns into an
                    // array handled one by one.
                    string[] extensions = Base.ToStrings(querys.GetString("Extension"));

                    for (int i = 0; i < extensions.Length; i++) {

                        // Upper-casing and dropping dots turns ".jpg", "jpg" and "JPG" into JPG,
                        // the form used for lookup, storage and image file names.
                        string extension = extensions[i].ToUpper().Replace(".", "");

                        // Empty entries and any entry with characters not allowed in file names
                        // are skipped, since the extension becomes part of the image file names
                        // below.
                        if (!Base.IsNull(extension) && extension.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0) {

                            if (Exists(extension)) {

                                // 操作数据库
                                using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {

                                    // An extension already listed keeps its name and images and
                                    // only takes the submitted State, which defaults to 1.
                                    if (database.DoUpdate("TS_EXTENSION", new Hash("State=" + querys.GetInt("State", 1)), true, new string[] { "Extension='" + Base.SqlFilter(extension) + "'" }) > 0) {

                                        sum++;

                                    }

                                }

                            } else {

                                // IconByExtension is given a placeholder file name with this
                                // extension and a target path under Data\Extension in the site's
                                // physical path, once for the Thumb_ file and once for the Icon_
                                // file.
                                Symbol.IconByExtension("xxx." + extension, true, Current.PhysicalPath + "Data\\Extension\\Thumb_" + extension + ".jpg");
                                Symbol.IconByExtension("xxx." + extension, false, Current.PhysicalPath + "Data\\Extension\\Icon_" + extension + ".jpg");

                                Hash data = new Hash();

                                // Type comes from the first list whose text contains the extension
                                // in braces, checked in the order image, sound, video, document,
                                // software; PNG matches the first list if "{PNG}" appears in
                                // IMAGEEXTENSION.
                                if (Global.IMAGEEXTENSION.IndexOf("{" + extension + "}") >= 0) {

                                    data["Type"] = 1;

                                } else if (Global.SOUNDEXTENSION.IndexOf("{" + extension + "}") >= 0) {

                                    data["Type"] = 2;

                                } else if (Global.VIDEOEXTENSION.IndexOf("{" + extension + "}") >= 0) {

                                    data["Type"] = 3;

                                } else if (Global.DOCUMENTEXTENSION.IndexOf("{" + extension + "}") >= 0) {

                                    data["Type"] = 4;

                                } else if (Global.SOFTEXTENSION.IndexOf("{" + extension + "}") >= 0) {

                                    data["Type"] = 5;

                                } else {

                                    // No list matched, so Type falls back to 6.
                                    data["Type"] = 6;

                                }

                                data["Name"] = querys.GetString("Name");
                                data["Extension"] = extension;
                                // The stored paths are relative and use forward slashes; Delete
                                // joins them to Current.PhysicalPath to remove the files.
                                data["Icon"] = "Data/Extension/Icon_" + extension + ".jpg";
                                data["Thumb"] = "Data/Extension/Thumb_" + extension + ".jpg";
                                data["State"] = querys.GetInt("State", 1);

                                // 操作数据库
                                using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {

                                    if (database.DoInsert("TS_EXTENSION", data) > 0) {

                                        // 记录日志
                                        Log.Append("添加新的" + (querys.GetInt("State", 1) == 1 ? "" : "危险") + "文件类型(" + extension + ")");

                                        sum++;

                                    }

                                }

                            }

                        }

                    }

                    if (sum > 0) {

                        // The result and log wording switch to the dangerous-type text whenever
                        // the submitted State is not 1.
                        return new Result(Result.SUCCESS, "添加新的" + (querys.GetInt("State", 1) == 1 ? "" : "危险") + "文件类型成功");

                    }

                    return new Result(Result.FAIL, "添加新的" + (querys.GetInt("State", 1) == 1 ? "" : "危险") + "文件类型失败");

                }

                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");

        }


        // 编辑文件类型
        public static Result Edit(Hash querys) {

                // 判断提交数据完整性
                if (Current.VerityId(querys.GetString("VerityId"), 60)) {

                    // 操作数据库
                    using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {

                        // 判断文件类型是否存在
                        Hash data = Detail(querys.GetInt("ExtensionId"));

                        // A missing row is recognized by Detail's ExtensionId not being positive.
                        if (data.GetInt("ExtensionId") > 0) {

                            // 生成新的文件类型提示
                            string msg = string.Empty;

                            Byte[] byImage = new Byte[0];

                            // 判断文件是否合法
                            if (Current.SavePostedFile("Icon", ref byImage) == 0) {

                                // Uploads over 100 * 1024 = 102400 bytes are refused with a
                                // message instead of being written.
                                if (byImage.Length > 100 * 1024) {

                                    msg = msg + "提交的小图标图片不能大于 100 KB ";

                                } else {

                                    // The upload is fitted into a 16 by 16 image centered on white
                                    // and saved as the Icon_ file named from the stored extension;
                                    // the old file is deleted first.
                                    Byte[] icon = Picture.CenterImage(byImage, 16, 16, "#ffffff", "#ffffff", Picture.PositionMode.Center);

                                    string icon_virtual = "Data/Extension/Icon_" + data.GetString("Extension") + ".jpg";
                                    Plus.FileDelete(Plus.GetPhysicalPath(Current.PhysicalPath, icon_virtual));
                                    Plus.SetFileContent(Plus.GetPhysicalPath(Current.PhysicalPath, icon_virtual), icon);

                                }

                            }

                            // The buffer is emptied before the Thumb upload is read, so that read
                            // starts from the same state as the Icon read.
                            byImage = null;
                            byImage = new Byte[0];

                            if (Current.SavePostedFile("Thumb", ref byImage) == 0) {

                                if (byImage.Length > 100 * 1024) {

                                    msg = msg + "提交的大图标图片不能大于 100 KB ";

                                } else {

                                    // The larger image is fitted into 32 by 32 the same way and
                                    // replaces the Thumb_ file.
                                    Byte[] thumb = Picture.CenterImage(byImage, 32, 32, "#ffffff", "#ffffff", Picture.PositionMode.Center);

                                    string thumb_virtual = "Data/Extension/Thumb_" + data.GetString("Extension") + ".jpg";
                                    Plus.FileDelete(Plus.GetPhysicalPath(Current.PhysicalPath, thumb_virtual));
                                    Plus.SetFileContent(Plus.GetPhysicalPath(Current.PhysicalPath, thumb_virtual), thumb);

                                }

                            }

                            byImage = null;

                            // Any size error blocks the name update, but an image that passed its
                            // own check has already been written by this point.
                            if (Base.IsNull(msg)) {

                                // Only Name changes in the row; the extension, Type and State stay
                                // as they were.
                                if (database.DoUpdate("TS_EXTENSION", new Hash("Name=" + querys.GetString("Name")), true, new string[] { "ExtensionId=" + data.GetInt("ExtensionId") }) > 0) {

                                    // 记录日志
                                    Log.Append("修改文件类型(" + data.GetString("Extension") + ")信息");

                                    return new Result(Result.SUCCESS, "修改文件类型信息成功");

                                }

                                return new Result(Result.FAIL, "修改文件类型信息失败");

                            }

                            // msg gathers every size complaint, so both images can be reported at
                            // once.
                            return new Result(Result.FAIL, msg);

                        }

                        return new Result(Result.FAIL, "要删除的文件类型不存在");

                    }

                }

                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");

        }


        // 禁止上传类型
        public static Result Warning(Hash querys) {

                // 判断提交数据完整性
                if (Current.VerityId(querys.GetString("VerityId"), 60)) {

                    // 判断文件类型是否存在
                    int id = querys.GetInt("ExtensionId");

                    if (id > 0) {

                        // 搜索文件类型信息
                        Hash data = Detail(id);

                        // 操作数据库
                        using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {

                            // The row is read first so the log can name the extension; State 2 is
                            // the value IsWarning tests for.
                            if (database.DoUpdate("TS_EXTENSION", new Hash("State=2"), true, new string[] { "ExtensionId=" + id }) > 0) {

                                // 记录日志
                                Log.Append("禁止上传文件类型(" + data.GetString("Extension") + ")");

                                return new Result(Result.SUCCESS, "禁止文件类型上传成功");

                            }

                            return new Result(Result.FAIL, "禁止文件类型上传失败");

                        }

                    }

                    return new Result(Result.FAIL, "要禁止的文件类型不存在");

                }

                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");

        }


        // 恢复上传的类型
        public static Result Reset(Hash querys) {

                // 判断提交数据完整性
                if (Current.VerityId(querys.GetString("VerityId"), 60)) {

                    // 判断文件类型是否存在
                    int id = querys.GetInt("ExtensionId");

                    if (id > 0) {

                        // 搜索文件类型信息
                        Hash data = Detail(id);

                        // 操作数据库
                        using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {

                            // Setting State back to 1, the value Add uses by default, means
                            // IsWarning no longer reports this type.
                            if (database.DoUpdate("TS_EXTENSION", new Hash("State=1"), true, new string[] { "ExtensionId=" + id }) > 0) {

                                // 记录日志
                                Log.Append("恢复上传文件类型(" + data.GetString("Extension") + ")");

                                return new Result(Result.SUCCESS, "恢复文件类型上传成功");

                            }

                            return new Result(Result.FAIL, "恢复文件类型上传失败");

                        }

                    }

                    return new Result(Result.FAIL, "要恢复的文件类型不存在");

                }

                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");

        }


        // 删除上传的类型
        public static Result Delete(Hash querys) {

                // 判断提交数据完整性
                if (Current.VerityId(querys.GetString("VerityId"), 60)) {

                    // 判断文件类型是否存在
                    int id = querys.GetInt("ExtensionId");

                    if (id > 0) {

                        // 搜索文件类型信息
                        Hash data = Detail(id);

                        // 操作数据库
                        using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {

                            // The row is read before deletion so its extension and stored image
                            // paths are still known afterwards.
                            if (database.DoDelete("TS_EXTENSION", true, new string[] { "ExtensionId=" + id }) > 0) {

                                // 删除文件类型图标
                                Plus.FileDelete(Current.PhysicalPath + data.GetString("Icon"));
                                // The image files are removed only after the row is deleted, using
                                // the relative paths stored by Add joined to Current.PhysicalPath.
                                Plus.FileDelete(Current.PhysicalPath + data.GetString("Thumb"));

                                // 记录日志
                                Log.Append("删除文件类型(" + data.GetString("Extension") + ")");

                                return new Result(Result.SUCCESS, "删除文件类型成功");

                            }

                            return new Result(Result.FAIL, "删除文件类型失败");

                        }

                    }

                    return new Result(Result.FAIL, "要删除的文件类型不存在");

                }

                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");

        }

    }

}
