using System;

namespace BlogReader
{
    /// <summary>
    /// Carries the list row that raised an event; RefreshLviItem passes itself in one.
    /// </summary>
    public class LVIItemEventArgs : EventArgs
    {
        private LVIItem _LVIItem = null;
        public LVIItemEventArgs(LVIItem lviItem)
        {
            _LVIItem = lviItem;
        }

        public LVIItem LVIItem
        {
            get { return _LVIItem; }
        }
    }
}
