/*
 * Form for creating a new clan or editing the current clan's settings, chosen by the WndType
 * passed to Init. Init switches the title and the Create/Save buttons and attaches validation to
 * the name, slogan and rules fields. In Edit mode it also fills those fields and the type from the
 * current clan data. Both buttons run OnFinish, which validates all three fields through the
 * helper and then sends either CreateClan or ChangeClanSettings. On success the window stops and
 * calls the caller's callback, and a successful creation also opens the clan window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Heroes.Common.Balance;
using Heroes.Common.Operations;
using static GameEngine;

public class CreateClanWindow : Window
{
	#region Public Types

	public enum WndType
	{ Create, Edit };

	#endregion

	#region Public methods

	public CreateClanWindow()
	{
	}

	public void Init(WndType wndType, Action onSuccess)
	{
		_wndType = wndType;
		_onSuccess = onSuccess;

		if(wndType == WndType.Create)
		{
			Utils.SetTextId(gameObject, "Title", "create_clan_window/create_title");
			Utils.SetVisible(gameObject, "CreateButton", true);
			Utils.SetVisible(gameObject, "SaveButton", false);
		}
		else if(wndType == WndType.Edit)
		{
			Utils.SetTextId(gameObject, "Title", "create_clan_window/edit_title");
			Utils.SetVisible(gameObject, "CreateButton", false);
			Utils.SetVisible(gameObject, "SaveButton", true);
		}

		// Each field gets its own restriction set from TextRestrictions.
		_nameInputField = GameUtils.SetupInputFieldValidation(GameManager.NetworkConnection, transform.ForceFindRec("NameInput").gameObject, TextRestrictions.ClanName);
		_sloganInputField = GameUtils.SetupInputFieldValidation(GameManager.NetworkConnection, transform.ForceFindRec("SloganInput").gameObject, TextRestrictions.ClanSlogan);
		_rulesInputField = GameUtils.SetupInputFieldValidation(GameManager.NetworkConnection, transform.ForceFindRec("RulesInput").gameObject, TextRestrictions.ClanRules);

		if(wndType == WndType.Edit)
		{
			_nameInputField.Text = GameManager.NetworkConnection.ClanLogic.ClanData.Settings.Name;
			_sloganInputField.Text = GameManager.NetworkConnection.ClanLogic.ClanData.Settings.Slogan;
			_rulesInputField.Text = GameManager.NetworkConnection.ClanLogic.ClanData.Settings.Rules;
			// In Create mode _clanType keeps the default ClanType value until the user picks a
			// type.
			_clanType = GameManager.NetworkConnection.ClanLogic.ClanData.Settings.Type;
		}
		UpdateView();
	}

	private ClanSettings GetSettings()
	{
		ClanSettings settings = new ClanSettings
		{
			Name = _nameInputField.Text,
			Slogan = _sloganInputField.Text,
			Rules = _rulesInputField.Text,
			Type = _clanType
		};
		return settings;
	}

	private void OnFinish()
	{
		// The send runs only from the helper's callback, once all three fields pass finalization.
		_helper.RequestFinalize(new List<InputFieldValidation>
		{
			_nameInputField,
			_sloganInputField,
			_rulesInputField
		}, () =>
		{
			if(_wndType == WndType.Create)
			{
				GameManager.NetworkConnection.ClanLogic.CreateClan(GetSettings(), () =>
				{
					// Stop runs before _onSuccess, and then a new ClanWindow is opened and given
					// Run before Init.
					Stop();
					_onSuccess();
					GameManager.WindowManager.Create<ClanWindow>("Windows/ClanWindow", clanWnd =>
					{
						clanWnd.IsDeleteOnStop = true;
						clanWnd.IsModal = true;
						clanWnd.Run();
						clanWnd.Init();
					});
				});
			}
			else
			{
				GameManager.NetworkConnection.ClanLogic.ChangeClanSettings(GetSettings(), () =>
				{
					Stop();
					_onSuccess();
				});
			}
		});
	}

	protected override void OnInitialize()
	{
		base.OnInitialize();

		_helper = gameObject.RequireComponent<InputFieldValidationHelper>();

		Utils.ApplyClickAction(gameObject, "CreateButton", OnFinish);
		Utils.ApplyClickAction(gameObject, "SaveButton", OnFinish);

		var clanTypeButton = transform.ForceFindRec("ClanTypeButton").gameObject;
		Utils.ApplyClickAction(clanTypeButton, () =>
		{
			PopupWindow.Show(null, wnd =>
			{
				RegisterChild(wnd);

				ClanLogic clanLogic = GameManager.NetworkConnection.ClanLogic;
				// Adds one button per ClanType value. The local copy of the loop variable gives
				// each button's handler its own value.
				foreach(ClanType slectedClanType in Enum.GetValues(typeof(ClanType)))
				{
					ClanType clanType = slectedClanType;
					wnd.AddButton(Localization.GetTextForce("clan_type_" + clanType), () =>
					{
						wnd.Stop();
						_clanType = clanType;
						UpdateView();
					});
				}
			});
		});
	}

	private void UpdateView()
	{
		// The label key is "clan_type_" plus the enum name, the same key the clan window header
		// uses.
		Utils.SetText(transform.ForceFindRec("ClanTypeButton").gameObject, "Text", Localization.GetTextForce("clan_type_" + _clanType));
	}

	public override void Run()
	{
		base.Run();
	}

	public override void Stop()
	{
		base.Stop();
		// The helper is cancelled after the base stop whenever the window stops, including after a
		// successful send.
		_helper.Cancel();
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
	}

	#endregion

	#region Private members

	private WndType _wndType;
	private InputFieldValidation _nameInputField;
	private InputFieldValidation _sloganInputField;
	private InputFieldValidation _rulesInputField;
	private InputFieldValidationHelper _helper;
	private ClanType _clanType;
	private Action _onSuccess;

	#endregion
}
