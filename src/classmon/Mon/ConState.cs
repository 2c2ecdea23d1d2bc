namespace classmon.Mon
{
	public enum ConState 
	{
		showrooms,
		joined,
		joinfail,
		loggedin,
		loginfail,
        info,
	}
}
