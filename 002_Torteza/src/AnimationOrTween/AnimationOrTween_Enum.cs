namespace AnimationOrTween
{
	/// <summary>
	/// Direction that the tween will be animating in.
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// Values are signed, so Reverse and Forward are opposites around Toggle at 0.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// What to do with set game objects, by index.
	/// </summary>

	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay = 1,
		IgnoreDisabledState = 2,
	}

	/// <summary>
	/// What to do with the game object once the animation finishes.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// These values equal Direction's: -1 goes with Reverse and 1 with Forward, so the two can
		/// be compared by value.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}

	/// <summary>
	/// What will trigger the tween
	/// </summary>

	public enum Trigger
	{
		/// <summary>
		/// There are no explicit values, so members count from 0 in order (OnActivate is 7,
		/// OnSelectFalse 13), and inserting one shifts every later value.
		/// </summary>
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
        OnActivate,
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,
		OnSelect,
		OnSelectTrue,
		OnSelectFalse,
	}
}
