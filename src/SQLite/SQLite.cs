/*
 * Two enums: CreateFlags is a bit-flag set where AllImplicit (3) equals ImplicitPK (1) |
 * ImplicitIndex (2), and NotifyTableChangedAction names insert, update and delete.
 */
using System;

namespace SQLite
{
    [Flags]
    public enum CreateFlags
    {
        None = 0,
        ImplicitPK = 1,
        ImplicitIndex = 2,
        AllImplicit = 3,
        AutoIncPK = 4
    }

    public enum NotifyTableChangedAction
    {
        Insert = 0,
        Update = 1,
        Delete = 2
    }
}
