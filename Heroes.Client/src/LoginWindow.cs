/// <summary>
/// Login window whose two buttons both just stop the window when clicked.
/// </summary>
public class LoginWindow : Window
{

	public LoginWindow()
	{
	}

	protected override void OnInitialize()
	{
		base.OnInitialize();

		Utils.ApplyClickAction(gameObject, "VkLoginButton", () => { Stop(); });
		Utils.ApplyClickAction(gameObject, "DefaultLoginButton", () => { Stop(); });
	}
}
