/*
 * Shows a file preview: Page_Load loads the file's detail, adds tags, a linked folder path and
 * preview markup to TheFile, then binds rAttributes to the file's attributes. PreviewHTML picks an
 * embed by the suffix of the Preview value and, for swf, flv and jpg, also stores ShareUrl and
 * ShareHTML in TheFile for the markup.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SXCL;
using SXCL.Core;
using TeldeRen;
using TeldeRen.Db;
using Resource = TeldeRen.Db.Resource;

public partial class Main_Global_Browser_AjaxFilePreview : System.Web.UI.Page
{
  protected Repeater rAttributes;
  public Hash TheFile;
  protected void Page_Load(object sender, EventArgs e)
  {
    Response.Cache.SetNoStore();
    // The same fid feeds every lookup below, so all the data describes one file.
    int fid = Base.ToInt(Request.Params["FileId"]);
    TheFile = Resource.File.Detail(fid);
    TheFile["Tags"] = Resource.File.Tags(fid);
    // NodePath gets a format with {0}, {1} and {2} slots that builds links calling
    // doResourcePreviewPath in the page script.
    TheFile["AtPath"] = Resource.Resource.NodePath(TheFile.GetInt("StorageId"), TheFile.GetInt("ParentId"), "<a href=\"javascript:doResourcePreviewPath({0},{1});\">{2}</a>");
    // PreviewHTML reads TheFile and writes ShareUrl and ShareHTML into it, so it must run after
    // Detail and before DataBind.
    TheFile["PreviewHTML"] = PreviewHTML();
    rAttributes.DataSource = Resource.File.Attributes(fid).ToDataTable("Attributes");
    this.DataBind();
  }
  private string PreviewHTML()
  {
    string file = TheFile.GetString("Preview");
    // Suffixes are tested in the order swf, flv, jpg, ignoring case; any other suffix, such as
    // png, falls through to the placeholder.
    if (file.EndsWith("swf", StringComparison.CurrentCultureIgnoreCase))
    {
      // The Last timestamp's ticks go in the query, so the URL changes when the file changes;
      // FileId 42 and ticks 123 give "Preview/42.ldd?123/.swf" after the site prefix.
      TheFile["ShareUrl"] = Current.Http + Current.Domain + Current.Virtual + "Preview/" + TheFile.GetInt("FileId") + ".ldd?" + TheFile.GetDateTime("Last").Ticks + "/.swf";
      TheFile["ShareHTML"] = "<embed width=\"" + TheFile.GetInt("Width") + "\" height=\"" + TheFile.GetInt("Height") + "\" src=\"" + TheFile["ShareUrl"] + "\" allowfullscreen=\"true\" wmode=\"opaque\" menu=\"false\" quality=\"high\" type=\"application/x-shockwave-flash\" pluginspage=\"http://www.macromedia.com/go/getflashplayer\"></embed>";
      return "<embed id=\"previewFlash\" width=\"" + TheFile.GetInt("Width") + "\" height=\"" + TheFile.GetInt("Height") + "\" src=\"" + TheFile["ShareUrl"] + "\" allowfullscreen=\"true\" wmode=\"opaque\" menu=\"false\" quality=\"high\" type=\"application/x-shockwave-flash\" pluginspage=\"http://www.macromedia.com/go/getflashplayer\"></embed><div id=\"barFlashOut\"><div id=\"barFlashIn\">100%</div></div><script>\r\n<!--\r\ndoResourcePreviewResize(); var __FlashTimeoutId = setTimeout(doResourcePreviewProgress, 30); \r\n-->\r\n</script>";
    }
    else if (file.EndsWith("flv", StringComparison.CurrentCultureIgnoreCase))
    {
      // The player is 480 wide; height is 56 when Type is 2 and 360 otherwise.
      int w = 480, h = TheFile.GetInt("Type") == 2 ? 56 : 360;
      TheFile["ShareUrl"] = Current.Http + Current.Domain + Current.Virtual + "Preview/" + TheFile.GetInt("FileId") + ".ldd?" + TheFile.GetDateTime("Last").Ticks + "/.flv";
      // The '?' in ShareUrl is encoded as %3F so the query stays part of the file= value in
      // FlashVars, and the name is URL-encoded for the title value.
      TheFile["ShareHTML"] = "<embed width=\"" + w + "\" height=\"" + h + "\" src=\"Themes/Flash/SWFPlayer.swf\" FlashVars=\"file=" + TheFile.GetString("ShareUrl").Replace("?", "%3F") + "&title=" + HttpUtility.UrlEncode(TheFile.GetString("Name")) + "&autostart=true\" allowfullscreen=\"true\" wmode=\"opaque\" menu=\"false\" quality=\"high\" type=\"application/x-shockwave-flash\" pluginspage=\"http://www.macromedia.com/go/getflashplayer\"></embed>";
      return "<embed id=\"previewVideo\" width=\"" + w + "\" height=\"" + h + "\" src=\"Themes/Flash/SWFPlayer.swf\" FlashVars=\"file=" + TheFile.GetString("ShareUrl").Replace("?", "%3F") + "&title=" + HttpUtility.UrlEncode(TheFile.GetString("Name")) + "&autostart=true\" allowfullscreen=\"true\" wmode=\"opaque\" menu=\"false\" quality=\"high\" type=\"application/x-shockwave-flash\" pluginspage=\"http://www.macromedia.com/go/getflashplayer\"></embed><script>\r\n<!--\r\ndoResourcePreviewResize();\r\n-->\r\n</script>";
    }
    else if (file.EndsWith("jpg", StringComparison.CurrentCultureIgnoreCase))
    {
      // No suffix is added after the ticks for images, and the page's img calls
      // doResourcePreviewResize once it loads.
      TheFile["ShareUrl"] = Current.Http + Current.Domain + Current.Virtual + "Preview/" + TheFile.GetInt("FileId") + ".ldd?" + TheFile.GetDateTime("Last").Ticks;
      TheFile["ShareHTML"] = "<img src=\"" + TheFile.GetString("ShareUrl") + "\" />";
      return "<img id=\"previewImage\" src=\"" + TheFile.GetString("ShareUrl") + "\" onload=\"javascript:doResourcePreviewResize();\" />";
    }
    // This branch sets neither ShareUrl nor ShareHTML, so those keys stay as Detail left them.
    return "<div style=\"width:360px; height:280px; background:#ffffff;\"><table width=\"100%\" height=\"100%\"><tr><td align=\"center\">此文件没有可供预览的信息</td></tr></table></div><script>\r\n<!--\r\ndoResourcePreviewResize();\r\n-->\r\n</script>";
  }
}
