/*
 * Lists users for management after three checks on the sign-in ticket: a user id, a sign-in
 * location match, and a Popem value above 1. A Popem 2 caller is confined to their own grade's
 * subrange, and a requested GradeId outside it falls back to the scope root. The page then fetches
 * 20 users per page, builds a breadcrumb and pager, and binds. Each failed check stores a failure
 * Result and redirects to the site Default.aspx with a return URL; two of them also sign out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using SXCL;
using SXCL.Core;
using Table = SXCL.Core.Table;

using TeldeRen;
using TeldeRen.Db;
using Manage = TeldeRen.Db.Manage;

public partial class Main_User_Default : System.Web.UI.Page
{
    protected Repeater rUsers;
    public string PagesHTML;
    public string ParentId;
    public string ParentName;
    public string ParentBasic;
    public string ParentChilds;
    public string TicketId;
    public string Popem;
    public string GradeId;
    public string GradePath;
    public string Order;
    public string OrderName;
    public string Keyword;
    public string ReturnUrl;

    protected void Page_Load(object sender, EventArgs e)
    {
        Hash Ticket = Global.GetTicket(false);

        if (Ticket.GetInt("UserId") > 0)
        {
            // The address check is skipped when IPSignIn or AnySignIn is set; otherwise the
            // ticket's user must match the current address, else the session ends as signed in
            // elsewhere.
            if (Global.IPSignIn || Global.AnySignIn || Member.SameIP(Ticket.GetInt("UserId"), Current.UserAddress))
            {
                if (Ticket.GetInt("Popem") > 1)
                {
                    int RequestedGradeId = Base.ToInt(Request.Params["GradeId"]);
                    // Here Popem is at least 2, so only exactly 2 is scoped to the ticket's grade;
                    // Popem 3 gets scope 0.
                    int Scope = (Ticket.GetInt("Popem") <= 2) ? Ticket.GetInt("GradeId") : 0;

                    TicketId = Ticket.GetInt("UserId").ToString();
                    Popem = Ticket.GetInt("Popem").ToString();
                    string RequestedOrder = Base.ToString(Request.Params["Order"], "Last Desc");
                    // Order is kept only as a comma list of names made of word characters, dots
                    // and brackets, each optionally followed by asc or desc. For example, "Nick
                    // asc, Last desc" passes, while anything with quotes, semicolons or
                    // parentheses reverts to "Last Desc".
                    Order = Regex.IsMatch(RequestedOrder, @"^\s*[\w\.\[\]]+(\s+(asc|desc))?(\s*,\s*[\w\.\[\]]+(\s+(asc|desc))?)*\s*$", RegexOptions.IgnoreCase) ? RequestedOrder : "Last Desc";
                    OrderName = Base.ToString(Request.Params["DoOrder"], "- 最近登录 -");
                    Keyword = Request.Params["Keyword"];
                    ReturnUrl = Global.GetReturnUrl();
    
                    Hash TheGrade = Manage.Grade.Detail(Scope);

                    ParentId = Scope.ToString();
                    ParentName = (Scope > 0) ? TheGrade.GetString("Name") : "系统全局分组";

                    // ParentBasic falls back to "100000000" when the grade detail has no Basic
                    // value.
                    ParentBasic = TheGrade.GetString("Basic", "100000000");
                    ParentChilds = TheGrade.GetInt("Childs").ToString();

                    Hash SubRange = Manage.Grade.SubRange(Scope);

                    // && binds tighter than ||, so an id is accepted if it lies strictly between
                    // Min and Max or equals the scope. For example, with Min 100 and Max 200, 150
                    // is kept but 200 falls back to the scope.
                    if ((RequestedGradeId > SubRange.GetInt("Min")) && (RequestedGradeId < SubRange.GetInt("Max")) || (RequestedGradeId.ToString() == Scope.ToString()))
                    {
                        GradeId = Request.Params["GradeId"];
                    }
                    else
                    {
                        GradeId = Scope.ToString();
                    }

                    // Paging takes PageId with fallback 1 and 20 rows; GradeId is re-parsed from
                    // the string chosen above.
                    Table Users = TeldeRen.Db.User.List(Request.Params["KeyWord"], Base.ToInt(GradeId), Base.ToInt(Request.Params["PageId"], 1), 20, Order);
                    // The breadcrumb link carries the URL-encoded keyword so a grade link keeps
                    // the current search; {0} and {1} are placeholders handed to
                    // Manage.Grade.Parent.
                    GradePath = Manage.Grade.Parent(Base.ToInt(GradeId), " -&gt; <a href=\"Default.aspx?GradeId={0}&Keyword=" + HttpUtility.UrlEncode(Keyword) + "\">{1}</a>");

                    rUsers.DataSource = Users.ToDataTable("Users");
                    PagesHTML = Users.ToPageHTML("<a {1} class=\"page-previous\">上一页</a>|<a {1} class=\"page-item\">[{0}]</a>|<a {1} class=\"page-next\">下一页</a>", "PageId={0}", false);

                    DataBind();
                }
                else
                {
                    // A signed-in ticket with Popem 1 or less is not signed out, only sent back
                    // with a failure message.
                    Global.Result = new Result(Result.FAIL, "您不具备用户管理权限");
                    Response.Redirect(Current.Virtual + "Default.aspx?ReturnUrl=" + Global.GetReturnUrl());
                }
            }
            else 
            {
                Member.SignOut();

                Global.Result = new Result(Result.FAIL, "您的帐号在别处登录了");
                Response.Redirect(Current.Virtual + "Default.aspx?ReturnUrl=" + Global.GetReturnUrl());
            }
        }
        else
        {
            // No ticket user id means not signed in or expired: sign out, store the message and
            // redirect with the return URL.
            Member.SignOut();

            Global.Result = new Result(Result.FAIL, "尚未登录或登录已过期，请重新登录");
            Response.Redirect(Current.Virtual + "Default.aspx?ReturnUrl=" + Global.GetReturnUrl());
        }
    }
}
