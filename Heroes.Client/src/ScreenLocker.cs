/*
 * Window whose back action quits the application instead of closing itself.
 */
using UnityEngine;
using Heroes.Common.Operations;

public class ScreenLocker : Window
{
	public ScreenLocker()
		: base() {}

	protected override void OnInitialize()
	{
		base.OnInitialize();
	}

    public override void GoBack()
    {
        Utils.Quit();
    }
}
