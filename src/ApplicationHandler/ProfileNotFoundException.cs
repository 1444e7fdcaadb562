/*
 * Exception raised when a parsed table yields no profile range.
 */
using System;

namespace ET9300Utilities.ApplicationHandler
{
    public class ProfileNotFoundException : Exception
    {
        public ProfileNotFoundException(string text) : base(text) { }
    }
}
