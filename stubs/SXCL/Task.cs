// Stand-in for the maker's library SXCL, written from its callers: a background task started by Current.GlobalTaskStart.
using System.Web;

namespace SXCL
{
    public class Task
    {
        public Task(HttpContext context)
        {
            Contexts = context;
        }

        /// <summary>Free per-task state (progress), readable by other requests.</summary>
        public object Argument { get; set; }

        /// <summary>The HttpContext captured when the task was started.</summary>
        public HttpContext Contexts { get; private set; }
    }
}
