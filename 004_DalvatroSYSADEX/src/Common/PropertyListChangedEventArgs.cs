/*
 * Carries the reason for a property list change, and the key it affects, to handlers of the list's
 * Changed event.
 */
namespace Dalvatro.SYSADEX.Common
{
    using System;

    public class PropertyListChangedEventArgs : EventArgs
    {
        public readonly PropertyListChangeReason ChangeReason;

        /// <summary>
        /// Empty string for whole-list changes.
        /// </summary>
        public readonly string Key;

        public PropertyListChangedEventArgs(PropertyListChangeReason aoChangeReason, string asKey)
        {
            this.ChangeReason = aoChangeReason;
            this.Key = asKey;
        }
    }
}
