/*
 * Presents a multi-page data-migration dialog in which each MODE value indexes the page array and
 * ConnectMigrationController requests drive the page changes. A change records the page to hide,
 * the page to show and the back target through SetPage. It then fades out the CLOSE tween group,
 * swaps pages when that fade finishes, and fades in the OPEN group, whose finish sets isEffectEnd.
 * Clicks and request results are handled only while isEffectEnd is true, so they are ignored
 * during fades. Before each request the controller's isDone and isError are cleared, and Update
 * polls them every frame. Button1 is rechecked every frame and stays enabled only while logged in.
 */
using UnityEngine;
using Torteza.Resource;
using Torteza.Utility;

public class SephiDialogInheriting : MonoBehaviour 
{
	[SerializeField][Header("全体")]
	public GameObject[] page = null;

	/// <summary>
	/// False while a fade runs; it gates both PushButton and the result handling in Update.
	/// </summary>
	private bool isEffectEnd = false;

	private TweenAlpha[] m_TweenAlpha = null;

	/// <summary>
	/// oldPage is the page hidden on the next swap, newPage the page shown, and backPage the target
	/// for Button5 or for an error return.
	/// </summary>
	private MODE oldPage = MODE.SELECT;
	private MODE newPage = MODE.SELECT;
	private MODE backPage = MODE.SELECT;

	[SerializeField] [Header("選択画面")]
	public UIButton Button1 = null;

	[SerializeField] [Header("ID入力画面")]
	public UIInput idInput = null;
	public UIButton Button3 = null;

	[SerializeField] [Header("メールアドレス入力画面")]
	public UIInput mailInput = null;
	public UIButton Button8 = null;

	[SerializeField] [Header("ID表示画面")]
	public UILabel idLabel = null;

	[SerializeField] [Header("エラー画面")]
	public UILabel label = null;

	[Multiline]
	public string[] errorStr;

	[SerializeField] [Header("メール内容")]
	public string mailBody;
	public string mailSubject;

	// Use this for initialization
	void Awake()
	{
		m_TweenAlpha = this.gameObject.GetComponents<TweenAlpha>();
		// The object starts inactive, so Update does not run until StartDialog activates it.
		this.gameObject.SetActive(false);
		foreach(GameObject tempPage in page)
		{
			tempPage.SetActive(false);
		}
		setButton1();
	}

	// Update is called once per frame
	void Update()
	{
		setButton1();

		if (isEffectEnd) 
		{
			ConnectMigrationController instance = ConnectMigrationController.GetInstance();
			switch(newPage)
			{
			case MODE.ID_INPUT:
				// An ID must begin with "@" and be at least two characters long; "@a" enables the
				// button, while "a@b" does not.
				if(idInput.value.Length > 1 && idInput.value.IndexOf("@") == 0)
				{
					Button3.isEnabled = true;
				}else{
					Button3.isEnabled = false;
				}
				break;
			case MODE.CONNECT:
				if(instance.isError)
				{
					// errorStr is indexed by ERROR, where ID is 0 and CONNECT is 1, so it needs at
					// least two entries.
					label.text = errorStr[(int)ERROR.ID];
					// The back target is ID_INPUT, so Button5 on the error page returns to ID
					// entry with the field cleared.
					SetPage(MODE.ERROR,MODE.ID_INPUT);
					StartTweenAlpha((int)NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE,new EventDelegate(EeventDelegateModeChange));
				}
				// Both flags may be set in one frame; the error then wins, and the success page
				// is not shown.
				else if(instance.isDone)
				{
					SetPage(MODE.SUCCESS,MODE.NONE);
					StartTweenAlpha((int)NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE,new EventDelegate(EeventDelegateModeChange));
				}
				break;
			case MODE.GET_MAIL_CONNECT:
				if(instance.isError)
				{
					label.text = errorStr[(int)ERROR.CONNECT];
					SetPage(MODE.ERROR,MODE.SELECT);
					StartTweenAlpha((int)NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE,new EventDelegate(EeventDelegateModeChange));
				}
				else if(instance.isDone)
				{
					string mailAddr = instance.GetMailAddr();
					if(string.IsNullOrEmpty(mailAddr))
					{
						// A profile with no mail address leads to the INFO page instead of key
						// creation.
						SetPage(MODE.INFO,MODE.NONE);
						StartTweenAlpha((int)NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE,new EventDelegate(EeventDelegateModeChange));
					}else{
						// Flags are cleared before the next request so the old isDone does not
						// count as its result.
						instance.isDone = false;
						instance.isError = false;
						instance.RequestCreateMigrationKey();
						SetPage(MODE.GET_ID_CONNECT,MODE.SELECT);
						// The swap happens without fades and isEffectEnd stays true, so
						// GET_ID_CONNECT starts polling the new request on the next frame.
						ModeChange(false);
					}
				}
				break;
			case MODE.MAIL_INPUT:
				// A mail address needs "@" after at least one character; "a@b" passes, while "@b"
				// fails.
				if(mailInput.value.Length > 0 && mailInput.value.IndexOf("@") > 0)
				{
					Button8.isEnabled = true;
				}else{
					Button8.isEnabled = false;
				}
				break;
			case MODE.SET_MAIL_CONNECT:
				if(instance.isError)
				{
					label.text = errorStr[(int)ERROR.CONNECT];
					SetPage(MODE.ERROR,MODE.MAIL_INPUT);
					StartTweenAlpha((int)NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE,new EventDelegate(EeventDelegateModeChange));
				}
				else if(instance.isDone)
				{
					instance.isDone = false;
					instance.isError = false;
					instance.RequestCreateMigrationKey();
					SetPage(MODE.GET_ID_CONNECT,MODE.SELECT);
					ModeChange(false);
				}
				break;
			case MODE.GET_ID_CONNECT:
				if(instance.isError)
				{
					label.text = errorStr[(int)ERROR.CONNECT];
					// backPage here is the value stored on entry to GET_ID_CONNECT, which is
					// SELECT on every path shown.
					SetPage(MODE.ERROR,backPage);
					StartTweenAlpha((int)NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE,new EventDelegate(EeventDelegateModeChange));
				}
				else if(instance.isDone)
				{
					idLabel.text = instance.GetMigrationKey();
					SetPage(MODE.DISP_ID,MODE.NONE);
					StartTweenAlpha((int)NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE,new EventDelegate(EeventDelegateModeChange));
				}
				break;
			}


		}

	}

	internal void StartDialog()
	{
		// Both values are SELECT, so ModeChange hides and then shows the same page, leaving it
		// visible before the fade-in.
		this.oldPage = MODE.SELECT;
		this.newPage = MODE.SELECT;
		ModeChange(true);

		this.gameObject.SetActive(true);
	}

	enum MODE
	{
		SELECT,
		ID_INPUT,
		CONNECT,
		ERROR,
		SUCCESS,
		GET_MAIL_CONNECT,
		INFO,
		MAIL_INPUT,
		SET_MAIL_CONNECT,
		GET_ID_CONNECT,
		DISP_ID,
		/// <summary>
		/// NONE marks a page that has no back target.
		/// </summary>
		NONE = -1,
	}

	enum ERROR
	{
		ID,
		CONNECT
	}

	/// <summary>
	/// The action is chosen by the clicked button's GameObject name. Any name not listed still runs
	/// the close-then-open fade on the current page.
	/// </summary>
	public void PushButton()
	{
		ConnectMigrationController instance = ConnectMigrationController.GetInstance();
		GameObject btn = UIButton.current.gameObject;

		bool effectEnable = true;

		if(isEffectEnd)
		{
			if( string.Compare(btn.name, "Button1") == 0 )
			{
				// Button1 fetches the profile if no mail address is known, otherwise creates a key
				// if none exists, and otherwise shows the stored key.
				if(string.IsNullOrEmpty(instance.GetMailAddr()))
				{
					instance.isDone = false;
					instance.isError = false;
					instance.RequestGetConnectProfile();
					SetPage(MODE.GET_MAIL_CONNECT, MODE.NONE);
				}else if(string.IsNullOrEmpty(instance.GetMigrationKey()))
				{
					instance.isDone = false;
					instance.isError = false;
					instance.RequestCreateMigrationKey();
					SetPage(MODE.GET_ID_CONNECT, MODE.SELECT);
				}else{
					idLabel.text = instance.GetMigrationKey();
					SetPage(MODE.DISP_ID, MODE.NONE);
				}
			}
			else if( string.Compare(btn.name, "Button2") == 0 )
			{
				idInput.value = string.Empty;
				SetPage(MODE.ID_INPUT, MODE.NONE);
			}
			else if( string.Compare(btn.name, "Button3") == 0 )
			{
				instance.isDone = false;
				instance.isError = false;
				instance.RequestGetMigrationData(idInput.value);
				SetPage(MODE.CONNECT, MODE.NONE);
			}
			else if( string.Compare(btn.name, "Button4") == 0 || string.Compare(btn.name, "Button7") == 0 || string.Compare(btn.name, "Button9") == 0 || string.Compare(btn.name, "Button12") == 0 )
			{
				SetPage(MODE.SELECT, MODE.NONE);
			}
			else if( string.Compare(btn.name, "Button5") == 0 )
			{
				// Button5 returns from the error page to backPage, clearing the ID field when that
				// target is ID entry.
				if(backPage == MODE.ID_INPUT)
				{
					idInput.value = string.Empty;
				}
				SetPage(backPage, MODE.NONE);
			}
			else if( string.Compare(btn.name, "Button6") == 0 )
			{
				SetPage(MODE.MAIL_INPUT, MODE.NONE);
			}
			else if( string.Compare(btn.name, "Button8") == 0 )
			{
				instance.isDone = false;
				instance.isError = false;
				instance.RequestEditProfile(mailInput.value);
				SetPage(MODE.SET_MAIL_CONNECT, MODE.MAIL_INPUT);
			}
			else if( string.Compare(btn.name, "Button10") == 0 )
			{
				// Button10 and Button11 act without leaving the page, so no fade starts.
				effectEnable = false;

				string addr = instance.GetMailAddr();
				string subject = mailSubject;
				// Subject and body are escaped for the mailto URL, spaces as %20.
				string body = mailBody.Replace("|ID|",idLabel.text);
				Application.OpenURL("mailto:"+addr+"?subject="+ System.Uri.EscapeDataString(subject)+"&body="+System.Uri.EscapeDataString(body));
			}
			else if( string.Compare(btn.name, "Button11") == 0 )
			{
				effectEnable = false;
				CaptureScreen.CaptureScreenStart(this);
			}


			if(effectEnable)
			{
				StartTweenAlpha((int)NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE,new EventDelegate(EeventDelegateModeChange));
			}

		}
	}
	private void setButton1()
	{
		if (RalviVo.Controller.CheckLogin() == false) {
			this.Button1.isEnabled = false;
		}
		else {
			this.Button1.isEnabled = true;
		}
	}

	private void SetPage(MODE _newPage, MODE _backPage)
	{
		// oldPage takes the page currently shown so that ModeChange can hide it.
		oldPage = newPage;
		newPage = _newPage;
		backPage = _backPage;
	}

	/// <summary>
	/// Restarts every TweenAlpha on this object whose group matches, giving each one the callback.
	/// isEffectEnd is cleared even when no tween matches.
	/// </summary>
	private void StartTweenAlpha(int group, EventDelegate eventDelegate = null)
	{
		foreach (TweenAlpha tweenAlpha in m_TweenAlpha) 
		{
			if( tweenAlpha.tweenGroup == group)
			{
				tweenAlpha.SetOnFinished(eventDelegate);
				tweenAlpha.ResetToBeginning();
				tweenAlpha.enabled = true;
			}
		}
		this.isEffectEnd = false;
	}

	private void EeventDelegateModeChange() 
	{
		ModeChange(true);

	}

	/// <summary>
	/// page must follow the enum order, SELECT at 0 through DISP_ID at 10, because MODE values are
	/// cast straight to indices.
	/// </summary>
	private void ModeChange(bool isFade)
	{
		this.page[(int)this.oldPage].SetActive(false);
		this.page[(int)this.newPage].SetActive(true);

		if(isFade)
		{
			StartTweenAlpha((int)NGUIHelper.PANEL_ALPHA_GRUPE.OPEN, new EventDelegate(EffectEnd));
		}
	}

	private void EffectEnd()
	{
		this.isEffectEnd = true;
	}


}
