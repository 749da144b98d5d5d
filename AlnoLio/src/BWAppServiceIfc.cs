/*
 * Contract to start a service, read its start status, and stop it.
 */
namespace AlnoLio
{
	public interface BWAppServiceIfc
	{
		bool start();
		BWAppServiceProxy.Status statStart();
		bool stop(bool force);
	}
}
