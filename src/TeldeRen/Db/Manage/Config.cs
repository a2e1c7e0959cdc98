/*
 * Reads, writes and reports the system configuration and storage statistics. ToJSON and Set cover
 * the same seventeen items in three sections of the file named by Global.CONFIGFILENAME, and Reset
 * overwrites those items with fixed values. Set and Reset check the VerityId from the request hash
 * before writing anything, and they log the change only after every write succeeds. Stats and
 * UploadWeek each open their own SqlProvider and dispose it once their results are returned.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Data.SqlClient;

using SXCL;
using SXCL.Core;
using SXCL.Data;
using TeldeRen;
using TeldeRen.Db.Resource;

namespace TeldeRen.Db.Manage
{
	public class Config
	{
		/// <summary>
		/// 获取系统配置信息
		/// </summary>
		/// <returns>返回 JSON 格式的配置信息</returns>
		public static string ToJSON()
		{
			// The JSON is built by hand, and each value is escaped with JavaScriptStringEncode so
			// quotes or backslashes in a setting stay inside the string literal. Every value is
			// emitted as a string, so flags appear as their stored text, e.g. "True", not JSON
			// true.
			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.Append("{\r\n");
			stringBuilder.Append("                \"Name\":\"" + HttpUtility.JavaScriptStringEncode(Global.GetConfigItem(Global.CONFIGFILENAME, "commonSettings", "Name")) + "\",\r\n");
			stringBuilder.Append("                \"Theme\":\"" + HttpUtility.JavaScriptStringEncode(Global.GetConfigItem(Global.CONFIGFILENAME, "commonSettings", "Theme")) + "\",\r\n");
			stringBuilder.Append("                \"JoinIn\":\"" + HttpUtility.JavaScriptStringEncode(Global.GetConfigItem(Global.CONFIGFILENAME, "commonSettings", "JoinIn")) + "\",\r\n");
			stringBuilder.Append("                \"Ananyone\":\"" + HttpUtility.JavaScriptStringEncode(Global.GetConfigItem(Global.CONFIGFILENAME, "commonSettings", "Ananyone")) + "\",\r\n");
			stringBuilder.Append("                \"Robots\":\"" + HttpUtility.JavaScriptStringEncode(Global.GetConfigItem(Global.CONFIGFILENAME, "commonSettings", "Robots")) + "\",\r\n");
			stringBuilder.Append("                \"Reference\":\"" + HttpUtility.JavaScriptStringEncode(Global.GetConfigItem(Global.CONFIGFILENAME, "commonSettings", "Reference")) + "\",\r\n");
			stringBuilder.Append("                \"AnySignIn\":\"" + HttpUtility.JavaScriptStringEncode(Global.GetConfigItem(Global.CONFIGFILENAME, "commonSettings", "AnySignIn")) + "\",\r\n");
			stringBuilder.Append("                \"IPSignIn\":\"" + HttpUtility.JavaScriptStringEncode(Global.GetConfigItem(Global.CONFIGFILENAME, "commonSettings", "IPSignIn")) + "\",\r\n");
			stringBuilder.Append("                \"SerialId\":\"" + HttpUtility.JavaScriptStringEncode(Global.GetConfigItem(Global.CONFIGFILENAME, "commonSettings", "SerialId")) + "\",\r\n");

			stringBuilder.Append("                \"Smtp\":\"" + HttpUtility.JavaScriptStringEncode(Global.GetConfigItem(Global.CONFIGFILENAME, "smtpSettings", "Smtp")) + "\",\r\n");
			stringBuilder.Append("                \"Email\":\"" + HttpUtility.JavaScriptStringEncode(Global.GetConfigItem(Global.CONFIGFILENAME, "smtpSettings", "Email")) + "\",\r\n");
			stringBuilder.Append("                \"Account\":\"" + HttpUtility.JavaScriptStringEncode(Global.GetConfigItem(Global.CONFIGFILENAME, "smtpSettings", "Account")) + "\",\r\n");
			stringBuilder.Append("                \"Password\":\"" + HttpUtility.JavaScriptStringEncode(Global.GetConfigItem(Global.CONFIGFILENAME, "smtpSettings", "Password")) + "\",\r\n");
			
			stringBuilder.Append("                \"SSO\":\"" + HttpUtility.JavaScriptStringEncode(Global.GetConfigItem(Global.CONFIGFILENAME, "ssoSettings", "SSO")) + "\",\r\n");
			stringBuilder.Append("                \"Protocol\":\"" + HttpUtility.JavaScriptStringEncode(Global.GetConfigItem(Global.CONFIGFILENAME, "ssoSettings", "Protocol")) + "\",\r\n");
			stringBuilder.Append("                \"SignInUrl\":\"" + HttpUtility.JavaScriptStringEncode(Global.GetConfigItem(Global.CONFIGFILENAME, "ssoSettings", "SignInUrl")) + "\",\r\n");
			// The last item has no trailing comma, so an item added after it must add one here.
			stringBuilder.Append("                \"JoinInUrl\":\"" + HttpUtility.JavaScriptStringEncode(Global.GetConfigItem(Global.CONFIGFILENAME, "ssoSettings", "JoinInUrl")) + "\"\r\n");
			stringBuilder.Append("            }");

			return stringBuilder.ToString ();
		}

		/// <summary>
		/// Collects counts and capacity totals into one hash. Its keys include per-type keys and
		/// share keys that exist only when matching rows exist.
		/// </summary>
		public static Hash Stats()
		{
			using (SqlProvider sqlProvider = new SqlProvider(Global.ConnectionString))
			{
				int UserId = Global.GetTicket().GetInt("UserId");

				Hash stats = new Hash();

				// Returns one row: the storage count and the capacity and used sums from
				// TR_STORAGE, plus subquery counts of folders, files, users and tags.
				string sql = "Select Count(*) As Storages,Sum(Capacity) As Capacitys,Sum(Used) As Useds,(Select Count(*) From TR_FOLDER) As Folders,(Select Count(*) From TR_FILE) As Files,(Select Count(*) From TU_USER) As Users,(Select Count(*) From TS_TAG) As Tags From TR_STORAGE";
				Hash totals = sqlProvider.SqlReader(sql);
				stats["Storages"] = totals.GetInt("Storages");
				stats["Folders"] = totals.GetInt("Folders");
				stats["Files"] = totals.GetInt("Files");
				stats["Users"] = totals.GetInt("Users");
				stats["Tags"] = totals.GetInt("Tags");
				stats["Capacitys"] = totals.GetLong("Capacitys");
				stats["Useds"] = totals.GetLong("Useds");
				// Derived from the two sums, e.g. a capacity of 1000 and 400 used give Useable
				// 600.
				stats["Useable"] = stats.GetLong("Capacitys") - stats.GetLong ("Useds");

				sql = "Select Type, Count(*) As Files From TR_FILE Group By Type";
				Table table = sqlProvider.SqlSelect(sql);
				// Each file type gets its own key, e.g. Type value 3 with 12 files sets Type3 to
				// 12; types with no files get no key.
				for (int i = 0; i < table.Count; i ++)
					stats["Type" + table[i].GetString("Type")] = table[i].GetInt("Files");

				// Counts Share=1 files that have a TR_POPEM row for them with ResourceType 3,
				// OwnerId 0 and OwnerType 2.
				sql = "Select Count(*) From TR_FILE Where Share=1 And Exists(Select * From TR_POPEM Where ResourceId=TR_FILE.FileId And ResourceType=3 And OwnerId=0 And OwnerType=2)";
				int count = SXCL.Base.ToInt(sqlProvider.SqlScalar(sql));
				Table shares = sqlProvider.SqlSelect("Select Share, Count(*) As Files From TR_FILE Group By Share");
				for (int i = 0; i < shares.Count; i ++)
				{
					// A Share 2 row is copied as it is. Any other Share row sets Share0 to the
					// count above and Share1 to its own file total minus that count, e.g. a Share
					// 1 row of 50 files with 8 counted gives Share1 42 and Share0 8.
					if (shares[i].GetInt("Share") == 2)
						stats["Share2"] = shares[i].GetInt("Files");
					else
					{
						stats["Share1"] = shares[i].GetInt("Files") - count;
						stats["Share0"] = count;
					}
				}

				return stats;
			}
		}

		/// <summary>
		/// Counts files per day where First is within the last seven days and before the start of
		/// today, so today's uploads are left out. Days are labelled as mm/dd/yyyy text (CONVERT
		/// style 101) and ordered oldest first, and days with no files produce no row.
		/// </summary>
		public static Table UploadWeek()
		{
			using (SqlProvider sqlProvider = new SqlProvider(Global.ConnectionString))
				return sqlProvider.SqlSelect("Select CONVERT(VARCHAR(10),First,101) As Week, count(*) As Files From TR_FILE Where First>DateAdd(day,-7, getdate()) And First<'" + DateTime.Now.ToString("yyyy-MM-dd") + "' group by CONVERT(VARCHAR(10),First,101) Order By Min(First) Asc");
		}

		/// <summary>
		/// Writes every item from the request hash to the config file, but only if the VerityId
		/// check (called with 60 as its second argument) passes. A failed check writes nothing and
		/// returns the unsafe-request message.
		/// </summary>
		public static Result Set(Hash querys)
		{
			if (Current.VerityId(querys.GetString("VerityId"), 60))
			{
				try
				{
					// Items are written one at a time, so an exception partway through leaves the
					// earlier items already changed.
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "Name", querys.GetString("Name"));
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "Theme", querys.GetString("Theme"));
					// Flags go through GetBool and are stored as True or False, the text that
					// ToJSON later returns.
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "JoinIn", querys.GetBool("JoinIn").ToString());
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "Ananyone", querys.GetBool("Ananyone").ToString());
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "Robots", querys.GetBool("Robots").ToString());
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "Reference", querys.GetBool("Reference").ToString());
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "AnySignIn", querys.GetBool("AnySignIn").ToString());
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "IPSignIn", querys.GetBool("IPSignIn").ToString());
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "SerialId", querys.GetString("SerialId"));

					Global.SetConfigItem(Global.CONFIGFILENAME, "smtpSettings", "Smtp", querys.GetString("Smtp"));
					Global.SetConfigItem(Global.CONFIGFILENAME, "smtpSettings", "Email", querys.GetString("Email"));
					Global.SetConfigItem(Global.CONFIGFILENAME, "smtpSettings", "Account", querys.GetString("Account"));
					Global.SetConfigItem(Global.CONFIGFILENAME, "smtpSettings", "Password", querys.GetString("Password"));

					Global.SetConfigItem(Global.CONFIGFILENAME, "ssoSettings", "SSO", querys.GetBool("SSO").ToString());
					Global.SetConfigItem(Global.CONFIGFILENAME, "ssoSettings", "Protocol", querys.GetString("Protocol"));
					Global.SetConfigItem(Global.CONFIGFILENAME, "ssoSettings", "SignInUrl", querys.GetString("SignInUrl"));
					Global.SetConfigItem(Global.CONFIGFILENAME, "ssoSettings", "JoinInUrl", querys.GetString("JoinInUrl"));

					// Logged only after all writes succeed; a write that throws skips the log.
					Log.Append("修改系统配置信息");

					return new Result(Result.SUCCESS, "修改系统配置信息成功"); 
				}
				catch (System.IO.IOException)
				{
					// An IOException gets a hint about write permission on the file; other
					// exceptions report their own message.
					return new Result(Result.FAIL, "修改系统配置信息失败，请检查 App.Config 文件是否拥有可写权限"); 
				}
				catch (Exception e)
				{
					return new Result(Result.FAIL, "修改系统配置信息失败，" + e.Message); 
				}
			}
			else 
				return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试"); 
		}

		/// <summary>
		/// Same check and write order as Set, but with fixed values: JoinIn, Ananyone, Robots,
		/// Reference and AnySignIn on, IPSignIn and SSO off, Theme Default, and the other text
		/// items empty.
		/// </summary>
		public static Result Reset(Hash querys)
		{
			if (Current.VerityId(querys.GetString("VerityId"), 60))
			{
				try
				{
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "Name", "易好文件资源管理系统");
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "Theme", "Default");
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "JoinIn", "True");
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "Ananyone", "True");
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "Robots", "True");
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "Reference", "True");
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "AnySignIn", "True");
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "IPSignIn", "False");
					Global.SetConfigItem(Global.CONFIGFILENAME, "commonSettings", "SerialId", "");

					Global.SetConfigItem(Global.CONFIGFILENAME, "smtpSettings", "Smtp", "");
					Global.SetConfigItem(Global.CONFIGFILENAME, "smtpSettings", "Email", "");
					Global.SetConfigItem(Global.CONFIGFILENAME, "smtpSettings", "Account", "");
					Global.SetConfigItem(Global.CONFIGFILENAME, "smtpSettings", "Password", "");

					Global.SetConfigItem(Global.CONFIGFILENAME, "ssoSettings", "SSO", "False");
					Global.SetConfigItem(Global.CONFIGFILENAME, "ssoSettings", "Protocol", "");
					Global.SetConfigItem(Global.CONFIGFILENAME, "ssoSettings", "SignInUrl", "");
					Global.SetConfigItem(Global.CONFIGFILENAME, "ssoSettings", "JoinInUrl", "");

					Log.Append("恢复默认系统配置信息");

					return new Result(Result.SUCCESS, "恢复默认系统配置信息成功");
				}
				catch (System.IO.IOException)
				{
					return new Result(Result.FAIL, "恢复默认系统配置信息失败，请检查 App.Config 文件是否拥有可写权限"); 
				}
				catch
				{
					// Unlike Set, any non-IO failure returns a generic message without the
					// exception text.
					return new Result(Result.FAIL, "恢复默认系统配置信息失败"); 
				}
			}
			else 
				return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试"); 
		}
	}
}
