using System;
using R = AutoMate.Resources.Plugins.Crm.R;

namespace AutoMate.Plugins.Crm.Core
{
    /// <summary>
    /// What the steps share.
    /// </summary>
    public static class Utilities
    {
        public static string GetSessionString(AmlParam p, ActionInfo action)
        {
            return action.HasSession(p) ? String.Format(R.ActivitySDSession, action.GetSessionName(p)) : String.Empty;
        }
    }
}
