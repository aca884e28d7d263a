namespace Ralbedor.Kernel.Admin.Model
{
    public enum ActionType : int
    {
        Login = 1,
        Logoff,
        Create,
        Update,
        Delete
    };

    public enum InfomatStatus : int
    {
		NotWorking=1,
		Working=2
    };

	public enum MonitorStatus : int
	{
		Working = 0,
		NotWorking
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
		NotWorking
	}
}
