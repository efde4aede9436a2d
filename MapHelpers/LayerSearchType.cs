/*
 * Enumerates four layer search choices: Topmost, Visible, All and Single.
 */
using System;

namespace MapHelpers
{
    public enum LayerSearchType
    {
        Topmost,
        Visible,
        All,
        Single
    }//..enum
}
