/*
 * A menu whose cancel handler calls Back, a public method with an empty body.
 */
using UnityEngine;

public class UIRetry : UIBaseMenu
{
	public void Back()
	{
	}

	public override void OnCancel()
	{
		Back();
	}
}
