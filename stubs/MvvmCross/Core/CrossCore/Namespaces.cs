// Stand-in for MvvmCross 3: namespaces the app imports but uses nothing from. A namespace exists for the
// compiler only when a type is declared in it, so each gets one empty marker type here.
namespace Cirrious.CrossCore.UI
{
	internal static class NamespaceMarker
	{
	}
}

namespace Cirrious.CrossCore.WeakSubscription
{
	internal static class NamespaceMarker
	{
	}
}

namespace Cirrious.CrossCore.Platform.Interface
{
	internal static class NamespaceMarker
	{
	}
}

namespace Cirrious.MvvmCross
{
	internal static class NamespaceMarker
	{
	}
}

namespace Cirrious.MvvmCross.Plugins.Messenger
{
	internal static class NamespaceMarker
	{
	}
}
