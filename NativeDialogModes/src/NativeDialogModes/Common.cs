/*
 * Declares shared enums: store targets, two native dialog modes, and tween settings for what
 * triggers playback, which way it plays, and whether an object is enabled before play or disabled
 * after.
 */
using UnityEngine;
using JALMEZA.Gaming.The2048;
using Facebook.MiniJSON;

public enum StoreType{GPlay, AMZ, IOS, Appota, Other}

namespace NativeDialogModes{
	public enum eModes{
			WEBVIEW_DIALOG_MODE,
			
			FAST_APP_SWITCH_SHARE_DIALOG
		}
}

namespace AnimationOrTween{
	public enum Trigger
	{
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
	
	public enum Direction
	{
		/// <summary>
		/// Signed values let the direction act as a sign, with zero meaning toggle.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay = 1,
	}
	
	public enum DisableCondition
	{
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}
}
