using System;

namespace WiGigMsApiLogic
{
    /// <summary>
    /// A visible docks query's callback with the context it was started with.
    /// </summary>
    public class QueryCallBackInfo
    {
        /// <summary>
        /// Fired starts false. The caller sets it once the results have ended.
        /// </summary>
        public QueryCallBackInfo(QueryVisibleResults callBack, IntPtr context)
        {
            CallBack = callBack;
            Context = context;
        }

        public QueryVisibleResults CallBack { get; }

        /// <summary>
        /// Kept exactly as given. This class never reads through the pointer.
        /// </summary>
        public IntPtr Context { get; }

        /// <summary>
        /// True once the query's results have ended with ERROR_NO_MORE_ITEMS.
        /// </summary>
        public bool Fired { get; set; }
    }
}
