// Stand-in for the maker's library SXCL, written from its callers: base class of HTTP handlers, with session access.
using System.Web;
using System.Web.SessionState;

namespace SXCL.HttpHandle
{
    public abstract class Resource : IHttpHandler, IRequiresSessionState
    {
        public abstract void ProcessRequest(HttpContext context);

        public virtual bool IsReusable
        {
            get { return false; }
        }
    }
}
