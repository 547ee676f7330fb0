/// <summary>
/// The build platform. This is the PC build; IsSteam is set by Steam when its client runs.
/// </summary>
public static class Platform
{
	public static bool IsSteam = false;

	public static bool IsPc()
	{
		return true;
	}

	public static bool IsPs3()
	{
		return false;
	}

	public static bool IsXbox360()
	{
		return false;
	}
}
