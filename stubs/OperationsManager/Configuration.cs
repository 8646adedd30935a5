// Stand-in for the Operations Manager SDK, see ManagementGroup.cs.
namespace Microsoft.EnterpriseManagement.Configuration
{
    public enum ManagementPackAlertSeverity
    {
        Information,
        Warning,
        Error
    }
}
