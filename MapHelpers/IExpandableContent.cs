/*
 * Declares a contract for content that raises an event when its size changes.
 */
using System;

namespace MapHelpers
{
    public interface IExpandableContent
    {
        event EventHandler<EventArgs> ContentSizeChanged;
    }
}
