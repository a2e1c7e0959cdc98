// Stand-in for the maker's library SXCL, written from its callers: an operation's outcome (0 success, >0 failure).
using System;

namespace SXCL.Core
{
    [Serializable]
    public class Result
    {
        public const int SUCCESS = 0;
        public const int FAIL = 1;

        public Result(int code) : this(code, string.Empty) { }

        public Result(int code, string message)
        {
            Code = code;
            Message = message ?? string.Empty;
        }

        public int Code { get; private set; }

        public string Message { get; private set; }
    }
}
