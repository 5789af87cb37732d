/*
 * Holds no data or behaviour; it only marks members for code that checks for it.
 */
using System;

namespace Nortaren.Mobile.Core.DL.SQLite
{
    public class IgnoreAttribute : Attribute
    {
        public IgnoreAttribute()
        {
        }
    }
}
