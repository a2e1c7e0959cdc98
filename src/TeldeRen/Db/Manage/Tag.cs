/*
 * Manages the TS_TAG table: existence checks, lookup by id or name, a paged list with keyword and
 * initial filters, and bulk add, synonym edit and delete. Each method opens its own SqlProvider on
 * Global.ConnectionString and disposes it before returning. Name lookups test the Name column and
 * a parenthesised entry in Synonym, the "(a)(b)" form that Edit writes. Add, Edit and Delete check
 * the request's VerityId with Current.VerityId(…, 60) before touching data, and report the outcome
 * as a Result message.
 */
using System;
using System.Web;
using System.Text;
using System.Data.SqlClient;
using SXCL;
using SXCL.Core;
using SXCL.Data;

namespace TeldeRen.Db.Manage
{
	public class Tag
	{
		
		
		/// <summary>
		/// 判断指定标签是否存在
		/// </summary>
		public static bool Exists( string tag )
		{
			using( SqlProvider provider = new SqlProvider( Global.ConnectionString ) )
			{
				// The Synonym test searches for "(tag)", the same bracketed form Edit stores, so a
				// whole entry matches rather than part of one.
				return Base.ToInt( provider.DoScalar("TS_TAG","Count(*)",false,"Name='"+Base.SqlFilter(tag)+"'","Synonym Like '%("+Base.SqlFilter(tag)+")%'") ) > 0;
			}
		}
		
		
		/// <summary>
		/// 标签详细，通过标签编号
		/// </summary>
		public static Hash Detail( int id )
		{
			using( SqlProvider provider = new SqlProvider( Global.ConnectionString ) )
			{
				return provider.DoReader("TS_TAG","*",true,"TagId="+id);
			}
		}
		
		
		/// <summary>
		/// 标签详细，通过标签名称
		/// </summary>
		public static Hash Detail( string tag )
		{
			using( SqlProvider provider = new SqlProvider( Global.ConnectionString ) )
			{
				// Top 1 with TagId Asc returns the lowest-id row when several rows match.
				return provider.DoReader("TS_TAG","Top 1 *",false,"Name='"+Base.SqlFilter(tag)+"'","Synonym Like '%("+Base.SqlFilter(tag)+")%'","TagId Asc");
			}
		}
		
		
		/// <summary>
		/// 标签列表
		/// </summary>
		public static Table List( string keyword, string code, int pageId, int pageSize )
		{
			using( SqlProvider provider = new SqlProvider( Global.ConnectionString ) )
			{
				char[] sep={Convert.ToChar(",")};
				// Each comma-separated entry is split on "_". Only entries with exactly two parts
				// and a non-empty second part add a range.
				String[] ranges = Global.CHINESECHARS.Split(sep);

				string sql = "Select * From TS_TAG Where TagId>0 ";
				string countSql = "Select Count(*) From TS_TAG Where TagId>0 ";
				if(!Base.IsNull(keyword)){
					sql = sql + " And Name Like '%"+Base.SqlFilter(keyword)+"%' ";
					countSql = countSql + " And Name Like '%"+Base.SqlFilter(keyword)+"%' ";
				}
				if(!Base.IsNull(code)){
					// The initial filter matches names starting with code, or names inside the
					// range of any entry that starts with code. For example, entries "A_x,B_y"
					// with code "A" give Name Like 'A%' Or (Name>='x' And Name<'y').
					sql = sql + " And (Name Like '" + Base.SqlFilter(code) +"%' ";
					countSql = countSql + " And (Name Like '" + Base.SqlFilter(code) +"%' ";
					for(int i=0; i<ranges.Length; i++){
						if(ranges[i].StartsWith(code, StringComparison.InvariantCultureIgnoreCase))
						{
							String[] range = ranges[i].Split(Convert.ToChar("_"));
							if(range.Length == 2 && range[1] != "")
							{
								sql = sql + " Or (Name>='" + range[1] + "' ";
								countSql = countSql + " Or (Name>='" + range[1] + "' ";
								// The last entry has no following bound, so its range is open at
								// the top.
								if(i < ranges.Length-1 )
								{
									String[] nextRange = ranges[i+1].Split(Convert.ToChar("_"));
									if(nextRange.Length == 2 && nextRange[1] != ""){
										sql = sql + " And Name<'" + nextRange[1] + "' ";
										countSql = countSql + " And Name<'" + nextRange[1] + "' ";
									}
								}
								sql += " ) ";
								countSql += " ) ";
							}
						}
					}
					// This closes the parenthesis opened with the Like test, so the Or terms stay
					// grouped under the And.
					sql += " ) ";
					countSql += " ) ";
				}
				sql += "Order By Name Asc";
				// countSql repeats every filter without Order By, so the total matches the rows
				// being paged.
				return provider.SqlSelect( sql, countSql, pageId, pageSize, null );
			}
		}
		
		
		/// <summary>
		/// 添加新的标签
		/// </summary>
		public static Result Add( Hash querys )
		{
			if( Current.VerityId( querys.GetString("VerityId"),60 ) )
			{
				int count = 0;
				// One request can add several names. Blank names, and names that already exist as
				// a name or a synonym, are skipped. Success only needs one insert.
				string[] names = Base.ToStrings( querys.GetString("Name") );
				for( int i = 0; i < names.Length; i++ )
				{
					if(!Base.IsNull(names[i]) && !Exists(names[i]))
					{
						using( SqlProvider provider = new SqlProvider( Global.ConnectionString ) )
						{
							Hash values = new Hash();
							values["Name"] = names[i];
							if( provider.DoInsert("TS_TAG",values) > 0 )
							{
								Log.Append( "添加新的标签(" + names[i] + ")" );
								count++;
							}
						}
					}
				}
				if( count > 0 )
					return new Result( Result.SUCCESS, "添加新的标签成功" );
				else 
					return new Result( Result.FAIL, "添加新的标签失败" );
			}
			else
				return new Result( Result.FAIL, "不安全的网页请求，请返回上一页重试" );
		}
		
		
		/// <summary>
		/// 更改标签信息
		/// </summary>
		public static Result Edit( Hash querys )
		{
			if( Current.VerityId(querys.GetString("VerityId"),60) )
			{
				int id = querys.GetInt("TagId");
				Hash detail = Tag.Detail( id );
				// Detail yields no positive TagId when the id matches no row, which is treated as
				// a missing tag.
				if( detail.GetInt("TagId") > 0 )
				{
					using( SqlProvider provider = new SqlProvider( Global.ConnectionString ) )
					{
						Hash values = new Hash();
						// Each synonym is wrapped in parentheses, so the entries a and b become
						// "(a)(b)".
						values["Synonym"] = "(" + string.Join( ")(", Base.ToStrings(querys.GetString("Synonym")) ) + ")";

						if( provider.DoUpdate("TS_TAG",values,true,"TagId="+detail.GetInt("TagId")) > 0 )
						{
							Log.Append( "修改标签(" + detail.GetString("Name") + ")信息" );
							return new Result(Result.SUCCESS,"修改标签信息成功");
						}
						else
							return new Result(Result.FAIL,"修改标签信息失败");
					}
				}
				else
					return new Result(Result.FAIL,"修改标签信息失败，标签不存在或已删除");
			}
			else
				return new Result( Result.FAIL, "不安全的网页请求，请返回上一页重试" );
		}
		
		
		/// <summary>
		/// 删除标签
		/// </summary>
		public static Result Delete( Hash querys )
		{
			if( Current.VerityId(querys.GetString("VerityId"),60) )
			{
				if( querys.IsNull("TagId") )
				{
					return new Result(Result.FAIL,"删除标签失败，没有选择任何标签");
				}
				using( SqlProvider provider = new SqlProvider( Global.ConnectionString ) )
				{
					int count = 0;
					string[] list = Base.ToStrings( querys.GetString("TagId") );
					for( int i = 0; i < list.Length; i++ )
					{
						if(!Base.IsNull(list[i]))
						{
							// The detail is read before the delete so the log can still name the
							// tag.
							Hash detail = Tag.Detail( Base.ToInt(list[i]) );

							if( provider.DoDelete("TS_TAG",true,"TagId="+Base.ToInt(list[i])) > 0 )
							{
								
								// Links in TR_FILE_TAG are removed only when the tag row itself
								// was deleted.
								provider.DoDelete("TR_FILE_TAG",true,"TagId="+Base.ToInt(list[i]));
								
								Log.Append( "删除标签(" + detail.GetString("Name") + ")" );
								count++;
							}
						}
					}
					if( count > 0 )
						return new Result(Result.SUCCESS,"删除 "+count+" 个标签成功");
					else
						return new Result(Result.FAIL,"删除标签失败");
				}
			}
			else
				return new Result( Result.FAIL, "不安全的网页请求，请返回上一页重试" );
		}
	}
}
