// Stand-in of the device (Mono.Android): Android.Runtime, the JNI handle ownership kinds that peer constructors take.
namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

	[System.AttributeUsage(System.AttributeTargets.All)]
	public class PreserveAttribute : System.Attribute { public bool AllMembers { get; set; } }

	[System.AttributeUsage(System.AttributeTargets.All)]
	public class RegisterAttribute : System.Attribute { public RegisterAttribute(string name) { Name = name; } public string Name { get; set; } }
}
