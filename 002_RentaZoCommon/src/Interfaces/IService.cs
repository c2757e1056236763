namespace RentaZo.Common.Interfaces
{
	/// <summary>
	/// Marks an application-wide service (exception handler, global configuration, server
	/// administration); callers use no member of it.
	/// </summary>
	public interface IService
	{
	}

	/// <summary>
	/// Identifies a server session; ISession hands it out and IServerSessionManager takes it back.
	/// </summary>
	public interface ISessionKey
	{
	}
}
