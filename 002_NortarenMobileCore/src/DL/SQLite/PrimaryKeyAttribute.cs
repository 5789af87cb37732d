/*
 * Marker attribute with no members; only its presence on a member matters.
 */
using System;

namespace Nortaren.Mobile.Core.DL.SQLite
{
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute()
        {
        }
    }
}
