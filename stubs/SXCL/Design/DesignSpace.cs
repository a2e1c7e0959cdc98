// Stand-in for the maker's library SXCL, written from its callers: the project imports SXCL.Design but uses nothing
// in it, so this empty type only makes the namespace exist.
namespace SXCL.Design
{
    public static class DesignSpace
    {
    }
}
