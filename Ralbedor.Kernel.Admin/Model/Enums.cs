/*
 * Integer codes for admin actions and device statuses; alias members share a value, so Logout and
 * Logoff both equal 2.
 */
namespace Ralbedor.Kernel.Admin.Model
{
    public enum ActionType : int
    {
        Login = 1,
        Logoff,
        Create,
        Update,
        Delete,
        Logout = Logoff,
        Add = Create,
        Edit = Update,
        Modify = Update
    };

    public enum InfomatStatus : int
    {
		NotWorking=1,
		Working=2,
		Ok = Working,
		Failure = NotWorking
    };

	/// <summary>
	/// Counts from 0, so Working is 0 here but 2 in InfomatStatus.
	/// </summary>
	public enum MonitorStatus : int
	{
		Working = 0,
		NotWorking,
		Ok = Working,
		Fail = NotWorking
	};

    public enum MonitorTypeAttributeType : int
    {
        String = 1,
        Color
    };

    public enum SettingType : int
    {
        Int = 1,
        String
    }

	public enum TicketStallStatus : int
	{
		Working = 1,
		NotWorking,
		Available = Working,
		Inactive = NotWorking
	}
}
