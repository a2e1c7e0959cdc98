/*
 * Reads and changes stored file records in TR_FILE and in its tag table (TR_FILE_TAG) and
 * attribute table (TR_FILE_ATTRIBUTE). The read methods each open their own SqlProvider on
 * Global.ConnectionString and return a count, a flag, a Hash row or a Table. The write methods
 * (Upload, Edit, Rename, Attribute and Tags) first require Current.VerityId to accept the
 * request's VerityId. They then reuse Detail and Exists to load and check rows before changing
 * them. Upload writes the posted bytes to disk before it inserts or updates the row, then
 * recomputes the owner's and the storage's Used totals from TR_FILE. Successful changes are
 * recorded through Log.Append.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using SXCL;
using SXCL.IO;
using SXCL.Core;
using SXCL.Data;
using SXCL.Security;
using TeldeRen.Db.Manage;

namespace TeldeRen.Db.Resource
{
	/// <summary>
	/// 文件处理
	/// </summary>
	
	public class File
	{
		#region 文件信息
		
		/// <summary>
		/// 系统文件总数
		/// </summary>
		/// <returns>文件数</returns>
		public static int Count()
		{
			using(SqlProvider provider = new SqlProvider(Global.ConnectionString))
			{
				// Only rows with a positive FileId are counted. Upload compares this total with
				// the Files limit from the serial data.
				return Base.ToInt(provider.DoScalar("TR_FILE","Count(*)",true,"FileId>0"));
			}
		}
		
		/// <summary>
		/// 是否存在该文件
		/// </summary>
		/// <param name="storageId">所在网络硬盘编号</param>
		/// <param name="folderId">所在文件夹编号</param>
		/// <param name="id">文件编号</param>
		/// <param name="name">文件名称</param>
		/// <returns></returns>
		public static bool Exists(int storageId,int folderId,int id,string name)
		{
			using(SqlProvider provider = new SqlProvider(Global.ConnectionString))
			{
				// The FileId<>id condition leaves the file itself out of the name clash check. For
				// example, when Edit keeps file 7's name "a.txt" in the same folder, the count is
				// 0 and no clash is reported.
				return Base.ToInt(provider.DoScalar("TR_FILE","Count(*)",true,"StorageId="+storageId,"ParentId="+folderId,"FileId<>"+id,"Name='"+Base.SqlFilter(name)+"'")) > 0;
			}
		}
		/// <summary>
		/// 是否存在该文件
		/// </summary>
		/// <param name="storageId">所在网络硬盘编号</param>
		/// <param name="folderId">所在文件夹编号</param>
		/// <param name="name">文件名称</param>
		/// <returns></returns>
		public static bool Exists(int storageId,int folderId,string name)
		{
			using(SqlProvider provider = new SqlProvider(Global.ConnectionString))
			{
				// Unlike the overload above, no file is excluded. Upload's duplicate-name loop
				// calls this to find a free name.
				return Base.ToInt(provider.DoScalar("TR_FILE","Count(*)",true,"StorageId="+storageId,"ParentId="+folderId,"Name='"+Base.SqlFilter(name)+"'")) > 0;
			}
		}
		
		/// <summary>
		/// 其标签
		/// </summary>
		/// <param name="id">文件编号</param>
		/// <returns></returns>
		public static string Tags(int id)
		{
			using(SqlProvider provider = new SqlProvider(Global.ConnectionString))
			{
				string tags = string.Empty;
				
				// Tag names are collected from this file's TR_FILE_TAG rows in the order the table
				// returns them.
				Table table = provider.DoSelect("TR_FILE_TAG","*",true,"FileId="+id);
				
				for(int i=0;i<table.Count;i++)
				{
					// The names are joined with commas, and there is no leading comma. For
					// example, rows "x" and "y" give "x,y"; no rows give an empty string.
					tags += (string.IsNullOrEmpty(tags) ? "" : ",")+table[i].GetString("TagName");
				}
				
				return tags;
			}
		}
		
		/// <summary>
		/// 文件信息
		/// </summary>
		/// <param name="id">编号</param>
		/// <returns>文件信息</returns>
		
		public static Hash Detail(int id)
		{
			using(SqlProvider provider = new SqlProvider(Global.ConnectionString))
			{
				// OwnerName is the owner's Nick, or the Username when Nick is null or only spaces.
				// For example, Nick "  " with Username "lee" gives "lee".
				return provider.DoReader("TR_FILE","*, (Select Case When Nick is null Or rTrim(lTrim(Nick))='' Then Username Else Nick END From TU_USER Where UserId=TR_FILE.OwnerId) As OwnerName",true,"FileId="+id);
			}
		}
		/// <summary>
		/// 文件信息
		/// </summary>
		/// <param name="storageId">所在网络硬盘编号</param>
		/// <param name="folderId">所在文件夹编号</param>
		/// <param name="name">文件名称</param>
		/// <returns>文件信息</returns>
		public static Hash Detail(int storageId,int folderId,string name)
		{
			using(SqlProvider provider = new SqlProvider(Global.ConnectionString))
			{
				// The same row shape is looked up by storage, folder and display name. Upload uses
				// it to find the record it overwrites.
				return provider.DoReader("TR_FILE","*, (Select Case When Nick is null Or rTrim(lTrim(Nick))='' Then Username Else Nick END From TU_USER Where UserId=TR_FILE.OwnerId) As OwnerName",true,"StorageId="+storageId,"ParentId="+folderId,"Name='"+Base.SqlFilter(name)+"'");
			}
		}
		
		/// <summary>
		/// 文件属性列表
		/// </summary>
		/// <param name="id">文件编号</param>
		/// <returns>文件属性列表</returns>
		public static Table Attributes(int id)
		{
			using(SqlProvider provider = new SqlProvider(Global.ConnectionString))
			{
				// Each attribute value is joined with its name from TS_ATTRIBUTE and sorted by
				// AttributeId.
				return provider.DoSelect("TR_FILE_ATTRIBUTE","*, (Select Name From TS_ATTRIBUTE Where AttributeId=TR_FILE_ATTRIBUTE.AttributeId) As AttributeName",true,"FileId="+id+"","AttributeId Asc");
			}
		}
		
		
		/// <summary>
		/// 允许用户输入的属性列表
		/// </summary>
		/// <returns>属性列表</returns>
		public static Table AttributeInputs()
		{
			// A ticket Popem of 2 or more lists every non-system attribute. Lower values also
			// exclude attributes whose Manager column is above 0.
			if(Global.GetTicket(true).GetInt("Popem") >= 2)
			{
				return TeldeRen.Db.Manage.Attribute.Inputs("AttributeId, Name, Remark, Type, Required, [Values], [Default]","AttributeId>0 And [System]<=0",true);
			}
			else
			{
				return TeldeRen.Db.Manage.Attribute.Inputs("AttributeId, Name, Remark, Type, Required, [Values], [Default]","Manager<=0 And [System]<=0",true);
			}
		}
		/// <summary>
		/// 允许用户输入的属性列表
		/// </summary>
		/// <param name="id">文件编号</param>
		/// <returns>属性列表</returns>
		public static Table AttributeInputs(int id)
		{
			if(Global.GetTicket(true).GetInt("Popem") >= 2)
			{
				// The Default column is replaced by this file's stored value, so an edit form
				// shows the current data. When the file has no row for an attribute, the subquery
				// yields NULL.
				return TeldeRen.Db.Manage.Attribute.Inputs("AttributeId, Name, Remark, Type, Required, [Values], (Select AttributeValue From TR_FILE_ATTRIBUTE Where AttributeId=TS_ATTRIBUTE.AttributeId And FileId="+id+") As [Default]","AttributeId>0 And [System]<=0",true);
			}
			else
			{
				return TeldeRen.Db.Manage.Attribute.Inputs("AttributeId, Name, Remark, Type, Required, [Values], (Select AttributeValue From TR_FILE_ATTRIBUTE Where AttributeId=TS_ATTRIBUTE.AttributeId And FileId="+id+") As [Default]","Manager<=0 And [System]<=0",true);
			}
		}
		
		/// <summary>
		/// 文件相关标签
		/// </summary>
		/// <param name="files">文件列表</param>
		/// <returns>标签</returns>
		public static Table Tags(string files)
		{
			// When no file list is given, only rows with TagId<=0 are selected, and a constant
			// Files column of 0 keeps the same column shape as the branch below.
			if(Base.IsNull(files))
			{
				using(SqlProvider provider = new SqlProvider(Global.ConnectionString))
				{
					return provider.SqlSelect("Select *,0 As Files From TR_FILE_TAG Where TagId<=0");
				}
			}
			else
			{
				string[] arrays = Base.ToStrings(files);
				// Each entry is passed through Base.ToInt and back to text, so the IN list holds
				// only integers.
				string ids = string.Join(",",Array.ConvertAll(arrays,item => Base.ToInt(item).ToString()));
				using(SqlProvider provider = new SqlProvider(Global.ConnectionString))
				{
					// Files is the number of listed entries minus the number of tag rows found for
					// that tag. For example, with 5 files selected and a tag on 3 of them, Files
					// is 2; a value of 0 means every selected file carries the tag.
					string sql = "Select TagId, (Select Name From TS_TAG Where TagId=TR_FILE_TAG.TagId) As TagName,("+arrays.Length+"-Count(*)) As Files ";
					sql += "From TR_FILE_TAG Where FileId In ("+ids+") ";
					sql += "Group By TagId ";
					sql += "Order By TagId Asc ";
					
					return provider.SqlSelect(sql);
				}
			}
		}
		#endregion
		
		#region 文件处理
		
		/// <summary>
		/// 上传文件
		/// </summary>
		/// <param name="querys"></param>
		/// <returns></returns>
		public static Result Upload(Hash querys)
		{
			//验证有效性
			if(Current.VerityId(querys.GetString("VerityId"),60))
			{
				//验证系统允许保存最大文件数
				int files = SXCL.Security.Serial.SerialId(Global.SerialId).GetInt("Files");
				
				// The check is >= against the licensed count, so an upload is refused once the
				// count reaches the limit, not only after it passes it.
				if(Count() >= files) return new Result(11,"超出文件许可");
				
				/*
				 * 系统设置的文件类型分为6类，不同类型的文件显示的扩展文件图标不同
				 * 1.图像文件扩展
				 * 2.音频文件扩展
				 * 3.视频文件扩展
				 * 4.文档文件扩展
				 * 5.程序文件扩展
				 * 6.其它文件扩展
				 */
				int type = 0;
				// The storage, folder and display name come from the request, but the size comes
				// from the posted "FileData" part.
				int storageId = querys.GetInt("StorageId");
				int folderId = querys.GetInt("FolderId");
				long fileSize = Base.ToLong(Current.AttributePostedFile("FileData","Length"));
				string fileName = querys.GetString("Filename");
				//转大写
				string extension = Plus.GetFileExtension(fileName).Replace(".","").ToUpper();
				
				// The upper-case extension is wrapped in braces and searched for as a substring of
				// each list, and the first match wins, in the order image, sound, video, document,
				// soft. For example, "a.jpg" gives "{JPG}", and if IMAGEEXTENSION contains it the
				// type is 1; an extension found in no list gives type 6.
				if(Global.IMAGEEXTENSION.IndexOf("{"+extension+"}") >= 0) type = 1;
				else if(Global.SOUNDEXTENSION.IndexOf("{"+extension+"}") >= 0) type = 2;
				else if(Global.VIDEOEXTENSION.IndexOf("{"+extension+"}") >= 0) type = 3;
				else if(Global.DOCUMENTEXTENSION.IndexOf("{"+extension+"}") >= 0) type = 4;
				else if(Global.SOFTEXTENSION.IndexOf("{"+extension+"}") >= 0) type = 5;
				else type = 6;
				
				//验证是否为危险文件类型，如果是危险文件将被页面进行处理显示提示信息
				if(TeldeRen.Db.Manage.Extension.IsWarning(extension))
				{
					// Warning extensions are refused before any capacity check or disk write.
					return new Result(10,"危险文件类型");
				}
				//读取系统文件扩展
				Result extensionResult = TeldeRen.Db.Manage.Extension.Add(new Hash("VerityId="+querys.GetString("VerityId")+",Extension="+extension+",Name="+extension+",State=1"));
				if(extensionResult.Code != Result.SUCCESS)
				{
					return new Result(9,"无此文件类型");
				}
				//读取所在网络硬盘信息
				Hash storageInfo = TeldeRen.Db.Manage.Storage.Detail(storageId);
				//读取所在文件夹信息
				Hash folderInfo = Folder.Detail(folderId);
				//登录会员信息，读取会员网络使用量 文件上传者
				Hash userInfo = User.Detail(Global.GetTicket(true).GetInt("UserId"));
				// Without a logged-in user that has a positive UserId, the code skips straight to
				// the expired-login result at the end.
				if(userInfo.GetInt("UserId") > 0)
				{
					//是否超出系统存储空间
					if((fileSize+storageInfo.GetLong("Used")) > storageInfo.GetLong("Capacity"))
					{
						// Equality is allowed. For example, with a capacity of 100, a used total
						// of 90 and a 10-byte file, the sum of 100 is not greater than the
						// capacity, so the upload continues; the same rule then applies to the
						// user's quota.
						return new Result(7,"网络硬盘已满");
					}
					//是否超出会员存储空间
					if((fileSize+userInfo.GetLong("Used")) > userInfo.GetLong("Capacity"))
					{
						return new Result(6,"个人空间已满");
					}
					//定义存储文件ID编号变量
					int fileId = 0;
					//是否存在覆盖部分
					bool exists = false;
					//获取原始文件名
					string originalName = Path.GetFileName(fileName);
					//需重名文件的处理
					if(querys.GetInt("IsConvert") > 0)
					{
						// With IsConvert set, an existing file with the same display name in this
						// folder is overwritten instead of a new name being generated.
						Hash fileInfo = File.Detail(storageId,folderId,originalName);
						//检测是否存在该文件
						if(fileInfo.GetInt("FileId") > 0)
						{
							fileId = fileInfo.GetInt("FileId");
							// The stored disk name is reused so that the save below lands on the
							// existing file's path.
							fileName = fileInfo.GetString("FileName");
							//原文件由下面的保存覆盖，保存失败时原文件仍在
							exists = true;
						}
						else
						{
							// A new disk name is placed under a folder named after the upper-case
							// extension, with a GUID-based file name carrying the lower-case
							// extension.
							fileName = extension.ToUpper()+"/"+Plus.GetGuidFileName("."+extension.ToLower());
						}
					}
					else
					{
						//检测重名
						int i=1; string newfilename = Path.GetFileName(fileName);
						// Each candidate name is built from the submitted name, not from the
						// previous candidate. For example, if "a.txt" exists, the next try is
						// "a(1).txt", then "a(2).txt", until Exists returns false.
						while(File.Exists(storageId,folderId,newfilename))
						{
							newfilename = Path.GetFileNameWithoutExtension(fileName)+"("+(i)+")"+Path.GetExtension(fileName);
							i++;
						}
						originalName = newfilename;
						fileName = extension.ToUpper()+"/"+Plus.GetGuidFileName("."+extension.ToLower());
					}
					
					//服务器磁盘保存路径
					string savePath = Plus.GetPhysicalPath(storageInfo.GetString("Path"),fileName);
					//写入文件到硬盘
					int saveResult = Current.SavePostedFile(savePath,true,"FileData");
					// A save result of 0 means the bytes were written. The values 1, 2 and 3 map
					// to result codes 2, 3 and 4, and any other value maps to 5.
					if(saveResult == 0)
					{
						//初始化数据HASH表
						Hash hash = new Hash();
						// On overwrite, only Treat, TreatRemark and Length are written, so the
						// existing name, owner, path and share stay. For a new file, Path is
						// "storageId>" at the storage root (for example "4>") and otherwise the
						// folder's Path plus its id (for example "4>9/"). Share comes from the
						// storage at the root and from the folder otherwise.
						if(exists == false)
						{
							//网络硬盘
							hash["StorageId"] = storageId;
							//上级文件夹
							hash["ParentId"] = folderId;
							//用户是否进行重命名
							hash["Name"] = originalName;
							//当前操作会员
							hash["OwnerId"] = userInfo.GetInt("UserId");
							hash["OwnerGradeId"] = userInfo.GetInt("GradeId");
							//文件保存的路径跟文件夹一样
							hash["Path"] = folderId <= 0 ? (storageId+">") : (folderInfo.GetString("Path")+folderId+"/");
							//文件名称
							hash["FileName"] = fileName;
							//扩展文件名
							hash["Extension"] = extension;
							//保存文件类型 文档/图片/视频/ 等......
							hash["Type"] = type;
							//文件权限继承文件夹权限
							hash["Share"] = folderId <= 0 ? storageInfo.GetInt("Share") : folderInfo.GetInt("Share");
						}
						//默认0，可根据管理需要进行调操作 致正等
						hash["Treat"] = 0;
						//处理备注
						hash["TreatRemark"] = "已保存";
						
						//文件大小
						hash["Length"] = fileSize;
						
						// After the row changes, the owner's and storage's Used values are
						// recomputed as sums over TR_FILE rather than incremented, so an overwrite
						// counts only the new Length.
						using(SqlProvider provider = new SqlProvider(Global.ConnectionString))
						{
							if(exists)
							{
								//更新文件信息
								if(provider.DoUpdate("TR_FILE",hash,true,"FileId="+fileId) > 0)
								{
									//重新计算
									provider.SqlQuery("Update TU_USER Set Used=(Select Sum(Length) From TR_FILE Where OwnerId=TU_USER.UserId) Where UserId="+userInfo.GetInt("UserId"));
									//更新硬盘使用容量
									provider.SqlQuery("Update TR_STORAGE Set Last=GetDate(),Used=(Select Sum(Length) From TR_FILE Where StorageId=TR_STORAGE.StorageId) Where StorageId="+storageId);
									//更新文件夹最后变动时间
									provider.SqlQuery("Update TR_FOLDER Set Last=GetDate() Where FolderId="+folderId);
									//添加文件扩展，先删除原文件的同一扩展属性
									Hash subItems = querys.GetSubHash("FileAttribute");
									// Each key under FileAttribute is an attribute id. The
									// existing value for that id is deleted before the insert, so
									// one row per submitted attribute remains and attributes that
									// were not submitted are untouched.
									foreach(string subName in subItems.Keys)
									{
										provider.SqlQuery("Delete From TR_FILE_ATTRIBUTE Where FileId=@FileId And AttributeId=@AttributeId",new SqlParameter[]{new SqlParameter("@FileId",fileId),new SqlParameter("@AttributeId",Base.ToInt(subName))});
										Hash subItem = new Hash();
										subItem.Add("FileId",fileId);
										subItem.Add("AttributeId",Base.ToInt(subName));
										subItem.Add("AttributeValue",subItems.GetString(subName));
										provider.DoInsert("TR_FILE_ATTRIBUTE",subItem);
									}
									
									//添加日志
									Log.Append("覆盖文件(<label>"+System.Web.HttpUtility.HtmlEncode(originalName)+"</label>)",fileId,3,userInfo.GetInt("UserId"),userInfo.GetInt("UserId"),2);
									
									// The log entry uses the HTML-encoded display name and the
									// uploader as both owner and actor.
									return new Result(Result.SUCCESS,"上传文件成功");
								}
								else
								{
									return new Result(Result.FAIL,"上传文件失败");
								}
							}
							else
							{
								//添加文件信息
								if(provider.DoInsert("TR_FILE",hash) > 0)
								{
									//重新计算
									provider.SqlQuery("Update TU_USER Set Used=(Select Sum(Length) From TR_FILE Where OwnerId=TU_USER.UserId) Where UserId="+userInfo.GetInt("UserId"));
									//更新硬盘使用容量
									provider.SqlQuery("Update TR_STORAGE Set Last=GetDate(),Used=(Select Sum(Length) From TR_FILE Where StorageId=TR_STORAGE.StorageId) Where StorageId="+storageId);
									//更新文件夹最后变动时间
									provider.SqlQuery("Update TR_FOLDER Set Last=GetDate() Where FolderId="+folderId);
									//读取文件编号
									int insertId = Base.ToInt(provider.SqlScalar("Select Max(FileId) From TR_FILE Where StorageId="+storageId+" And ParentId="+folderId+" And Name='"+Base.SqlFilter(hash.GetString("Name"))+"'"));
									//文件权限提升一级
									Popem.Inherit(storageId,folderId,insertId,3,hash.GetString("Path"));
									
									//添加文件扩展
									Hash subItems = querys.GetSubHash("FileAttribute");
									// insertId is the largest FileId with this storage, folder and
									// name, taken to be the row just inserted. Popem.Inherit is
									// then given that id and the file's Path. Attribute rows are
									// inserted without a prior delete because the file is new.
									foreach(string subName in subItems.Keys)
									{
										Hash subItem = new Hash();
										subItem.Add("FileId",insertId);
										subItem.Add("AttributeId",Base.ToInt(subName));
										subItem.Add("AttributeValue",subItems.GetString(subName));
										provider.DoInsert("TR_FILE_ATTRIBUTE",subItem);
									}
									
									//添加日志
									Log.Append("上传新文件(<label>"+System.Web.HttpUtility.HtmlEncode(originalName)+"</label>)",insertId,3,userInfo.GetInt("UserId"),userInfo.GetInt("UserId"),2);
									return new Result(Result.SUCCESS,"上传文件成功");
								}
								// This is reached when the insert reports no affected row; the
								// bytes saved above are left on disk.
								return new Result(Result.FAIL,"上传文件失败");
							}
						}
					}
					else if(saveResult == 1)
					{
						return new Result(2,"文件写入失败");
					}
					else if(saveResult == 2)
					{
						return new Result(3,"路经没有权限");
					}
					else if(saveResult == 3)
					{
						return new Result(4,"提交文件为空");
					}
					else
					{
						return new Result(5,"发生未知错误");
					}
				}
				// This is reached when the ticket's user could not be loaded with a positive
				// UserId.
				return new Result(8,"登录状态过期");
			}
			// A VerityId rejected by Current.VerityId ends the upload before any check runs.
			return new Result(12,"危险网页操作");
		}
		
		
		#endregion
		#region 会员网络硬盘
		/// <summary>
		/// 编辑文件信息
		/// </summary>
		/// <param name="querys">Hash表数据</param>
		/// <returns>Result</returns>
		
		public static Result Edit(Hash querys)
		{
			// 验证有效性
			if(Current.VerityId(querys.GetString("VerityId"),60))
			{
				// The FileId from the request selects the record, and its storage and folder are
				// taken from the stored row rather than from the request.
				int fileId = querys.GetInt("FileId");
				//其它操作者信息
				Hash sessionHash = Global.GetTicket(true);
				//初始化文件信息
				Hash fileHash = File.Detail(fileId);
				
				// A loaded row without a positive FileId means the file was not found, which ends
				// with the failure message at the bottom.
				if(fileHash.GetInt("FileId") > 0)
				{
					//是否存在该文件
					if(File.Exists(fileHash.GetInt("StorageId"),fileHash.GetInt("ParentId"),fileId,querys.GetString("Name")))
					{
						// Because the file's own id is excluded, keeping the current name does not
						// count as a clash.
						return new Result(Result.FAIL,"修改文件信息失败，文件["+querys.GetString("Name")+"]已存在");
					}
					//需要修改的主要属性信息
					Hash hash = new Hash();
					hash["Name"] = querys.GetString("Name");
					hash["Remark"] = querys.GetString("Remark");
					// Last is written as the text form of the local time.
					hash["Last"] = DateTime.Now.ToString();
					
					using(SqlProvider provider = new SqlProvider(Global.ConnectionString))
					{
						//修改
						if(provider.DoUpdate("TR_FILE",hash,true,"FileId="+fileHash.GetInt("FileId")) > 0)
						{
							//更新磁盘最后操作时间
							provider.SqlQuery("Update TR_STORAGE Set Last=GetDate() Where StorageId="+fileHash.GetInt("StorageId"));
							//更新文件夹最后操作时间
							provider.SqlQuery("Update TR_FOLDER Set Last=GetDate() Where FolderId="+fileHash.GetInt("ParentId"));
							
							//修改标签
							string[] tags = Base.ToStrings(querys.GetString("Tags"));
							//固化 FileTag
							provider.DoDelete("TR_FILE_TAG",true,"FileId="+fileHash.GetInt("FileId"));
							// All of the file's tag rows were deleted just above, so this loop
							// rebuilds the tag set from the submitted comma list and skips empty
							// entries.
							for(int i=0;i<tags.Length;i++)
							{
								if(!Base.IsNull(tags[i]))
								{
									Hash tagRow = TeldeRen.Db.Manage.Tag.Detail(tags[i].Trim());
									// A tag name unknown to the system is first created through
									// Tag.Add with a fresh VerityId, then reloaded to obtain its
									// TagId.
									if(tagRow.GetInt("TagId") <= 0)
									{
										//初始化数据HASH表
										tagRow["VerityId"] = Current.VerityId();
										tagRow["Name"] = tags[i].Trim();
										//添加系统标签
										TeldeRen.Db.Manage.Tag.Add(tagRow);
										//读取系统标签
										tagRow = TeldeRen.Db.Manage.Tag.Detail(tags[i].Trim());
									}
									//如果文件没有此标签则添加
									if(Base.ToInt(provider.DoScalar("TR_FILE_TAG","Count(*)",true,"FileId="+fileHash.GetInt("FileId"),"TagId="+tagRow.GetInt("TagId"))) <= 0)
									{
										// The count check before this insert stops a name repeated
										// in the submitted list from being linked twice.
										tagRow["FileId"] = fileHash.GetInt("FileId");
										tagRow["TagName"] = tags[i].Trim();
										provider.DoInsert("TR_FILE_TAG",tagRow);
									}
								}
							}
							
							//是否允许扩展属性中设置只管理员权限的属性
							if(Global.GetTicket(true).GetInt("Popem") >= 2)
							{
								//删除文件属性存在的属性
								provider.DoDelete("TR_FILE_ATTRIBUTE",true,"FileId="+fileHash.GetInt("FileId"),"Exists(Select * From TS_ATTRIBUTE Where AttributeId=TR_FILE_ATTRIBUTE.AttributeId)");
							}
							else
							{
								//删除文件属性存在的属性,并且该权限属于普通用户
								provider.DoDelete("TR_FILE_ATTRIBUTE",true,"FileId="+fileHash.GetInt("FileId"),"Exists(Select * From TS_ATTRIBUTE Where AttributeId=TR_FILE_ATTRIBUTE.AttributeId And Manager<=0)");
							}
							//添加重新提交的扩展属性
							Hash subItems = querys.GetSubHash("FileAttribute");
							// The deletes just above clear either every known attribute (Popem 2
							// or more) or only those with Manager<=0, so manager-only values
							// survive an edit by other users. Every submitted attribute is then
							// inserted fresh.
							foreach(string subName in subItems.Keys)
							{
								Hash subItem = new Hash();
								subItem.Add("FileId",fileHash.GetInt("FileId"));
								subItem.Add("AttributeId",Base.ToInt(subName));
								subItem.Add("AttributeValue",subItems.GetString(subName));
								provider.DoInsert("TR_FILE_ATTRIBUTE",subItem);
							}
							
							//添加日志
							Log.Append("修改文件(<label>"+System.Web.HttpUtility.HtmlEncode(querys.GetString("Name"))+"</label>)信息",fileHash.GetInt("FileId"),3,fileHash.GetInt("OwnerId"),sessionHash.GetInt("UserId"),3);
							
							return new Result(Result.SUCCESS,"修改文件信息成功");
						}
						return new Result(Result.FAIL,"修改文件信息失败");
					}
				}
				return new Result(Result.FAIL,"修改文件信息失败，要修改信息的文件不存在");
			}
			return new Result(Result.FAIL,"不安全的网页请求，请返回上一页重试");
		}
		/// <summary>
		/// 文件重命名
		/// </summary>
		/// <param name="querys"></param>
		/// <returns></returns>
		public static Result Rename(Hash querys)
		{
			// 验证有效性
			if(Current.VerityId(querys.GetString("VerityId"),60))
			{
				// k counts successful renames and also supplies the running number appended to
				// each name.
				int k = 0;
				// Numeric gives the first number and defaults to 1.
				int start = querys.GetInt("Numeric",1);
				string rename = querys.GetString("Name");
				string[] fileIds = Base.ToStrings(querys.GetString("FileId"));
				
				Hash sessionHash = Global.GetTicket(true);
				
				using(SqlProvider provider = new SqlProvider(Global.ConnectionString))
				{
					//循环重命名
					for(int i=0;i<fileIds.Length;i++)
					{
						if(!Base.IsNull(fileIds[i]))
						{
							// Each file becomes the trimmed name plus "(start+k)". For example,
							// with Name "Photo", Numeric 5 and ids 3,x,8, the results are Photo(5)
							// and Photo(6); the non-numeric id does not advance the number unless
							// its update affects a row.
							int id = Base.ToInt(fileIds[i]);
							//初始化文件信息
							Hash fileHash = File.Detail(id);
							//更新重命名
							if(provider.SqlQuery("Update TR_FILE Set Name='"+Base.SqlFilter(rename.Trim())+"("+(start+k)+")' Where FileId="+id) > 0)
							{
								//添加日志
								Log.Append("重命名文件(<label>"+System.Web.HttpUtility.HtmlEncode(fileHash.GetString("Name"))+"</label>)",fileHash.GetInt("FileId"),3,fileHash.GetInt("OwnerId"),sessionHash.GetInt("UserId"),5);
								// The log records the old name, because fileHash was loaded before
								// the update.
								k++;
							}
						}
					}
				}
				// The result is success when at least one update changed a row.
				if(k > 0)
				{
					return new Result(Result.SUCCESS," "+k+" 个文件重命名成功");
				}
				return new Result(Result.FAIL,"文件重命名失败");
			}
			return new Result(Result.FAIL,"不安全的网页请求，请返回上一页重试");
		}
		/// <summary>
		/// 扩展属性操作
		/// </summary>
		/// <param name="querys">Hash表数据</param>
		/// <returns>Result</returns>
		public static Result Attribute(Hash querys)
		{
			// 验证有效性
			if(Current.VerityId(querys.GetString("VerityId"),60))
			{
				int k = 0;
				string[] fileIds = Base.ToStrings(querys.GetString("FileId"));
				
				Hash sessionHash = Global.GetTicket(true);
				// The same submitted attribute set is applied to every listed file.
				Hash subHash = querys.GetSubHash("FileAttribute");
				
				using(SqlProvider provider = new SqlProvider(Global.ConnectionString))
				{
					//循环处理
					for(int i=0;i<fileIds.Length;i++)
					{
						if(!Base.IsNull(fileIds[i]))
						{
							// Every non-empty id is processed, even when no file with that id
							// exists.
							int id = Base.ToInt(fileIds[i]);
							//初始化文件信息
							Hash fileHash = File.Detail(id);
							//添加重新提交的扩展属性
							//是否允许扩展属性中设置只管理员权限的属性
							if(sessionHash.GetInt("Popem") >= 2)
							{
								//删除文件属性存在的属性
								provider.DoDelete("TR_FILE_ATTRIBUTE",true,"FileId="+id,"Exists(Select * From TS_ATTRIBUTE Where AttributeId=TR_FILE_ATTRIBUTE.AttributeId)");
							}
							else
							{
								//删除文件属性存在的属性,并且该权限属于普通用户
								provider.DoDelete("TR_FILE_ATTRIBUTE",true,"FileId="+id,"Exists(Select * From TS_ATTRIBUTE Where AttributeId=TR_FILE_ATTRIBUTE.AttributeId And Manager<=0)");
							}
							// The delete above follows the same Popem rule as Edit, so non-manager
							// users keep the manager-only values.
							foreach(string subName in subHash.Keys)
							{
								Hash subItem = new Hash();
								subItem.Add("FileId",id);
								subItem.Add("AttributeId",Base.ToInt(subName));
								subItem.Add("AttributeValue",subHash.GetString(subName));
								
								provider.DoInsert("TR_FILE_ATTRIBUTE",subItem);
							}
							//添加日志
							Log.Append("修改文件(<label>"+System.Web.HttpUtility.HtmlEncode(fileHash.GetString("Name"))+"</label>)扩展属性信息",fileHash.GetInt("FileId"),3,fileHash.GetInt("OwnerId"),sessionHash.GetInt("UserId"),5);
						
							// k counts processed ids, not rows changed; the log entry is written
							// regardless of the insert results.
							k++;
						}
					}
				}
				if(k > 0)
				{
					return new Result(Result.SUCCESS,"修改 "+k+" 个文件扩展信息成功");
				}
				return new Result(0,"修改文件扩展信息失败");
			}
			return new Result(Result.FAIL,"不安全的网页请求，请返回上一页重试");
		}
		
		/// <summary>
		/// 设置标签
		/// </summary>
		/// <param name="querys">Hash表数据</param>
		/// <returns>Result</returns>
		public static Result Tags(Hash querys)
		{
			// 验证有效性
			if(Current.VerityId(querys.GetString("VerityId"),60))
			{
				int k = 0;
				// Each SetTag entry has the form name_action. Splitting on "_" must give exactly
				// two parts, so a tag name containing an underscore is ignored.
				string[] setTags = Base.ToStrings(querys.GetString("SetTag"));
				string[] fileIds = Base.ToStrings(querys.GetString("FileId"));
				// The ids are turned into integers once and shared by every tag statement below.
				string ids = string.Join(",",Array.ConvertAll(fileIds,item => Base.ToInt(item).ToString()));
				
				Hash sessionHash = Global.GetTicket(true);
				
				using(SqlProvider provider = new SqlProvider(Global.ConnectionString))
				{
					string formatAdd = string.Empty;
					string formatDel = string.Empty;
					
					//执行添加/删除标签不需要读取是否已有该文件标签
					for(int i=0;i<setTags.Length;i++)
					{
						string[] kv = Base.ToString(setTags[i]).Split(Convert.ToChar("_"));
						if((!Base.IsNull(setTags[i])) && kv.Length == 2)
						{
							//不存在此标签，则新建此标签
							if(!(kv[0].Trim() == "" || TeldeRen.Db.Manage.Tag.Exists(kv[0].Trim())))
							{
								// A missing non-empty tag name is registered first. An action
								// other than "1" or "2" therefore only creates the tag.
								Hash hash = new Hash();
								//初始化数据HASH表
								hash["VerityId"] = Current.VerityId();
								hash["Name"] = kv[0].Trim();
								//添加系统标签
								TeldeRen.Db.Manage.Tag.Add(hash);
							}
							//读取系统标签
							Hash tag = TeldeRen.Db.Manage.Tag.Detail(kv[0].Trim());
							
							// Action "2" adds the tag through a single INSERT ... SELECT over
							// TR_FILE. The NOT EXISTS condition skips files that already carry the
							// tag, and ids with no TR_FILE row add nothing.
							if(kv[1] == "2")
							{
								//为选择的文件添加标签
								string sql = "INSERT INTO TR_FILE_TAG (FileId, TagId, TagName) Select FileId, "+(tag.GetInt("TagId"))+",'"+Base.SqlFilter(kv[0].Trim())+"' From TR_FILE Where FileId In ("+ids+") And Not Exists(Select * From TR_FILE_TAG Where FileId=TR_FILE.FileId And TagId="+tag.GetInt("TagId")+")";
								// k counts tag operations that affected at least one row, not
								// files. For example, adding two tags to three files where one tag
								// is already on all three gives k=1.
								if(provider.SqlQuery(sql) > 0)
								{
									k++;
								}
								//读取为文件添加的标签名称
								formatAdd += (string.IsNullOrEmpty(formatAdd) ? "" : ",")+ kv[0].Trim();
							}
							// Action "1" removes the tag.
							if(kv[1] == "1")
							{
								//为选择的文件删除标签
								string sql = "Delete TR_FILE_TAG Where FileId In ("+ids+") And (TagId="+(tag.GetInt("TagId"))+" Or TagName='"+Base.SqlFilter(kv[0].Trim())+"')";
								// Removal matches either the TagId or the stored TagName, so rows
								// whose TagName matches are removed even if their TagId differs.
								if(provider.SqlQuery(sql) > 0)
								{
									k++;
								}
								//读取为文件删除的标签名称
								formatDel += (string.IsNullOrEmpty(formatDel) ? "" : ",")+ kv[0].Trim();
							}
						}
					}
					// Logging is done once per file after all tag statements. Each file gets at
					// most one add entry and one remove entry, each listing all the names
					// involved.
					for(int i=0;i<fileIds.Length;i++)
					{
						if(!Base.IsNull(fileIds[i]))
						{
							//初始化文件信息
							Hash fileHash = Detail(Base.ToInt(fileIds[i]));
							//添加标签记录增加
							if(!Base.IsNull(formatAdd))
							{
								//添加日志
								Log.Append("为文件(<label>"+System.Web.HttpUtility.HtmlEncode(fileHash.GetString("Name"))+"</label>)添加标签(<label>"+System.Web.HttpUtility.HtmlEncode(formatAdd)+"</label>)",fileHash.GetInt("FileId"),3,fileHash.GetInt("OwnerId"),sessionHash.GetInt("UserId"),5);
							}
							//添加标签记录减少
							if(!Base.IsNull(formatDel))
							{
								//添加日志
								Log.Append("为文件(<label>"+System.Web.HttpUtility.HtmlEncode(fileHash.GetString("Name"))+"</label>)移除标签(<label>"+System.Web.HttpUtility.HtmlEncode(formatDel)+"</label>)",fileHash.GetInt("FileId"),3,fileHash.GetInt("OwnerId"),sessionHash.GetInt("UserId"),5);
							}
						}
					}
				}
				// Success needs at least one statement that affected rows, even though the log
				// entries above are written either way.
				if(k > 0)
				{
					return new Result(Result.SUCCESS,"设置 "+k+" 个标签成功");
				}
				return new Result(Result.FAIL,"设置文件标签失败");
			}
			return new Result(Result.FAIL,"不安全的网页请求，请返回上一页重试");
		}
		#endregion
	}
}
