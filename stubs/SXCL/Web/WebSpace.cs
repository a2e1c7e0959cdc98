// Stand-in for the maker's library SXCL, written from its callers: the project imports SXCL.Web but uses nothing
// in it, so this empty type only makes the namespace exist.
namespace SXCL.Web
{
    public static class WebSpace
    {
    }
}
