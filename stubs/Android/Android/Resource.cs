// Stand-in of the device (Mono.Android): Android.Resource, the framework's resource ids (public SDK values).
namespace Android
{
	/// <summary>
	/// Each nested class here holds only a few ids; Android's framework Resource classes define
	/// many more.
	/// </summary>
	public static class Resource
	{
		public static class Attribute
		{
			public const int Id = 16842960;
			public const int Text = 16843087;
			public const int TextSize = 16842901;
			public const int TextColor = 16842904;
			public const int Background = 16842964;
			public const int Src = 16843033;
			public const int Orientation = 16842948;
			public const int StateFocused = 16842908;
			public const int StateEnabled = 16842910;
			public const int StateSelected = 16842914;
			public const int StateChecked = 16842912;
			public const int StatePressed = 16842919;
			public const int StateActivated = 16843518;
			public const int EditTextStyle = 16842862;
			public const int TextViewStyle = 16842884;
		}
		public static class Animation { public const int FadeIn = 17432576; public const int FadeOut = 17432577; public const int SlideInLeft = 17432578; public const int SlideOutRight = 17432579; }
		public static class Id { public const int Content = 16908290; public const int List = 16908298; public const int Text1 = 16908308; public const int Empty = 16908292; }
		public static class Color { public const int White = 17170443; public const int Black = 17170444; public const int Transparent = 17170445; public const int DarkerGray = 17170432; }
		public static class Layout { public const int SimpleListItem1 = 17367043; public const int SimpleSpinnerItem = 17367048; public const int SimpleSpinnerDropDownItem = 17367049; }
		public static class Style { public const int ThemeNoTitleBar = 16973830; public const int ThemeTranslucentNoTitleBar = 16973841; }
		public static class Drawable { public const int IcDialogAlert = 17301543; public const int IcDialogInfo = 17301659; }
	}
}
