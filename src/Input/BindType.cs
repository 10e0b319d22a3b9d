namespace GameFramework.Input
{
	/// <summary>
	/// The device a binding slot reads: none, the keyboard, the mouse or a game pad.
	/// </summary>
	enum BindType
	{
		None,
		Keyboard,
		Mouse,
		GamePad
	}

	/// <summary>
	/// Game pad buttons a binding can name. Their names are written to Bindings.xml and form
	/// material names, so they stay as spelt.
	/// </summary>
	enum GamepadButtons
	{
		A,
		B,
		Back,
		LeftShoulder,
		LeftStick,
		RightShoulder,
		RightStick,
		Start,
		X,
		Y,
		Down,
		Up,
		Left,
		Right,
		RightTrigger,
		LeftTrigger
	}
}
