/*
 * Drives one message window from a msgClass. ShowNewMessage copies the message's texts and flags
 * to whichever UI parts are assigned and remembers the message. OK or Cancel then closes the
 * window and reports 1 or 0, with the message_id, to GameManager._interface.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The one message window: a new message replaces the one shown.
/// </summary>
public class MessageScript : MonoBehaviour
{
	public static MessageScript _message;

	public GameObject window;
	public Text titleText, descriptionText, coinsText, okText, cancelText;
	public GameObject okButton, cancelButton, coinsLine;
	public GameObject textBox, lineBox, handTutorial;
	public Text advTitleText, advDescriptionText, advEndDescriptionText;
	public Image advIcon;
	public Transform transformCoins;

	msgClass current;

	void Awake()
	{
		_message = this;
	}

	public void ShowNewMessage(msgClass m)
	{
		current = m;
		SetText(titleText, m.title_text);
		SetText(descriptionText, m.description_text);
		SetText(okText, m.ok_button_text);
		SetText(cancelText, m.cancel_button_text);
		SetText(coinsText, m.coins_ui_text);
		SetText(advTitleText, m.adv_title_text);
		SetText(advDescriptionText, m.adv_description_text);
		SetText(advEndDescriptionText, m.adv_end_description_text);
		SetActive(okButton, m.ok_button);
		SetActive(cancelButton, m.cancel_button);
		SetActive(coinsLine, m.coins_ui);
		SetActive(textBox, m.text_box);
		SetActive(lineBox, m.line_box);
		SetActive(handTutorial, m.hand_tutorial);
		if (advIcon)
		{
			advIcon.sprite = m.adv_icon;
			// The icon is hidden when the message has none.
			advIcon.gameObject.SetActive(m.adv_icon != null);
		}
		if (window)
		{
			RectTransform rect = window.GetComponent<RectTransform>();
			// Only a positive windows_scale sets the height; zero keeps whatever height the
			// previous message left.
			if (rect && m.windows_scale > 0) rect.sizeDelta = new Vector2(rect.sizeDelta.x, m.windows_scale);
			window.SetActive(true);
		}
	}

	public void OnOK()
	{
		Respond(1);
	}

	public void OnCancel()
	{
		Respond(0);
	}

	public void CloseMessage()
	{
		current = null;
		SetActive(window, false);
	}

	void Respond(int respond)
	{
		// The message is taken before CloseMessage clears it, so a later press finds null and
		// reports nothing.
		msgClass m = current;
		CloseMessage();
		if (m == null) return;
		// A message may store one PlayerPrefs string on either button, before the answer is passed
		// on.
		if (!string.IsNullOrEmpty(m.button_save_name))
		{
			PlayerPrefs.SetString(m.button_save_name, m.button_save_data);
		}
		if (GameManager._interface) GameManager._interface.MessageRespond(m.message_id, respond);
	}

	static void SetText(Text t, string s)
	{
		if (t) t.text = s;
	}

	static void SetActive(GameObject g, bool on)
	{
		if (g) g.SetActive(on);
	}
}
