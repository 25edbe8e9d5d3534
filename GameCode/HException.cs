/*
 * An exception carrying a key and a showToast flag that defaults to true. The message-only
 * constructor is private.
 */
using System;

namespace GameCode
{
    public class HException: Exception
    {
        public readonly string key;
        public readonly bool showToast= true;
        public HException()
        {
        }

        HException(string msg) : base(msg)
        {
        }

        public HException(string msg, string key, bool showToast = true): base(msg)
        {
            this.key = key;
            this.showToast = showToast;
        }
    }
}
