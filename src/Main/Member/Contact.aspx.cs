/*
 * Reads the contact text file under Data\Include and the JoinIn setting, then binds them for the
 * uncached contact page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SXCL;
using SXCL.IO;

public partial class Main_Member_Contact : System.Web.UI.Page
{
    public bool JoinIn;
    public string Contact;

    protected void Page_Load(object sender, EventArgs e)
    {
        Response.Cache.SetNoStore();

        JoinIn = TeldeRen.Global.JoinIn;
        Contact = Plus.GetFileContent(Current.PhysicalPath + "Data\\Include\\Contact.txt");

        this.DataBind();
    }
}
