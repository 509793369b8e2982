/*
 * Fixes the numeric codes for CRM errors, and DynamicsCrmAction declares one ActivityException for
 * each member.
 */
using AutoMate.Plugins.Crm.Activities.DynamicsCrm;

namespace AutoMate.Plugins.Crm.Actions
{
    public enum CrmErrors
    {
        FileNotExist = 28010,
        FileAlreadyExist = 28022,
        TimeOut = 28029,
        AutoDiscoveryFailed = 28052,
        CrmFailed = 31000,
        Session = 32000,
    }
}
