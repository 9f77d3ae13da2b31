// Stands in for the InternetReachabilityVerifier plugin, not rebuilt: the net is verified, and a handler
// added to statusChangedDelegate is told NetVerified as soon as it subscribes; the status never changes after.

public class InternetReachabilityVerifier
{
	public enum Status
	{
		Offline,
		PendingVerification,
		Error,
		Mismatch,
		NetVerified
	}

	public delegate void StatusChangedDelegate(Status newStatus);

	private static InternetReachabilityVerifier instance = new InternetReachabilityVerifier();

	public static InternetReachabilityVerifier Instance
	{
		get { return instance; }
	}

	public event StatusChangedDelegate statusChangedDelegate
	{
		add
		{
			value(Status.NetVerified);
		}
		remove
		{
		}
	}
}
